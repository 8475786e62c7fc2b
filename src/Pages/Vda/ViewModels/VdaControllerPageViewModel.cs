/*
 * Drives the installer page where the VDA is told how to find its delivery controllers: configure
 * later, a typed address list, an Active Directory site, MCS, or a web socket token. The
 * AddressType setter copies the chosen option into VdaDataModel and BrokerAgentComponent. Its
 * change handler starts a BackgroundWorker lookup for AD sites, and the completed handler fills
 * the read-only site list. PageActivate rebuilds the combo options from the installed components,
 * the available groups and the environment mode. PageValidate writes the choice into UserPrefs and
 * keeps backups that the next PageActivate restores. It also adds or removes the web socket token
 * component.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller.RemotePC.ComponentGroups;
using Microsoft.Practices.Unity;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Controls;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;
using Obrotro.MetaInstaller.Vda.Components;
using Obrotro.MetaInstaller.Vda.ComponentGroups;
using Obrotro.MetaInstaller.WizardFramework;
using Obrotro.MetaInstaller.UI.Resources;
using ControllerAddressType = Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels.AddressType;

#endregion

namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    /// <summary>
    /// Implements IDisposable only to release the AD lookup BackgroundWorker it owns.
    /// </summary>
    public class VdaControllerPageViewModel : ServerAddressesPageViewModel, IDisposable
    {
        /// <summary>
        /// C# runs field initializers before the base constructor, so _vdaControllerComboOptions is
        /// already filled when the body indexes it.
        /// </summary>
        public VdaControllerPageViewModel(MainWindowViewModel mainWindowViewModel, VdaDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            // The lookup uses the enum's integer value as a list position, so it only picks the
            // right option while positions match the enum values. Property-changed handlers are
            // registered afterwards, so this first assignment does not start an AD lookup.
            AddressType = _vdaControllerComboOptions[(int)VdaDataModel.AddressType];

            ReadingActiveDirectory = false;
            // RunWorkerCompleted is raised through the synchronization context captured by
            // RunWorkerAsync. When the worker is started from the UI thread, the completed handler
            // can safely update bound properties and the observable site list.
            _adLookupWorker = new BackgroundWorker();
            _adLookupWorker.DoWork += LookupAddressFromAd;
            _adLookupWorker.RunWorkerCompleted += LookupAddressFromAdCompleted;

            _writableActiveDirectoryAddresses = new ObservableCollection<ActiveDirectoryXdSiteViewModel>();
            // The view binds to this read-only wrapper, while only the completed handler mutates
            // the underlying writable collection.
            ActiveDirectoryAddresses = new ReadOnlyObservableCollection<ActiveDirectoryXdSiteViewModel>(_writableActiveDirectoryAddresses);

            PageTitle = PageStrings.ControllerPage_PageTitle;
            NavigationTitle = PageStrings.ControllerPage_NavigationTitle;
            RegisterOnPropertyChangedHandler(() => AddressType, AddressTypeChanged);
            RegisterOnPropertyChangedHandler(() => CurrentActiveDirectoryAddress, UpdateNextButtonState);

            RetryAdSearchCommand = new SimpleParameterCommand(RetryAdSearchExecute);
            // Assigning through the setter runs token validation at once, so the error message and
            // Next state already reflect an empty token.
            Token = string.Empty;
            // The predicate returns true, so the learn-more link is always clickable.
            LearnMoreCommand = new SimpleParameterCommand(LearnMoreExecute, o=>true);
        }

        public SimpleParameterCommand RetryAdSearchCommand { get; private set; }

        private VdaDataModel VdaDataModel
        {
            // Yields null when the base DataModel is not a VdaDataModel; most members here
            // dereference it without a check.
            get { return DataModel as VdaDataModel; }
        }

        public override CoreUtilities.TestAddressDelegate TestAddressFuntion
        {
            get { return CoreUtilities.TestAddressWcf; }
        }

        protected internal override bool ValidateAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            // Trimming happens before the length check, so "  abc  " counts as three characters.
            address = address.Trim();

            // Verifying a minimum length
            if (string.IsNullOrEmpty(address) || address.Length < 6)
            {
                return false;
            }
            try
            {
                // Parse is used only to detect IP syntax. Purely numeric text such as "123456"
                // also parses as IPv4 and so is rejected.
                IPAddress.Parse(address);
            }
            catch (FormatException)
            {
                return true;
            }

            return false;
        }

        public VdaControllerOption AddressType
        {
            get { return _addressType; }
            set
            {
                // A null selection, which a combo can push when its items change, falls back to
                // the registry option by position.
                if (value == null)
                {
                    value = _vdaControllerComboOptions[(int)ControllerAddressType.RegistryBasedEntry];
                }
                // The data model and the broker flag are updated before the change notification,
                // so the registered AddressTypeChanged handler sees consistent state.
                VdaDataModel.AddressType = value.TypeOfAddress;

                if (value.TypeOfAddress == ControllerAddressType.McsProvided)
                {
                    BrokerAgentComponent.McsProvidedSelected = true;
                }
                else
                {
                    BrokerAgentComponent.McsProvidedSelected = false;
                }

                OnPropertyChanged(ref _addressType, value, () => AddressType);
            }
        }

        public bool AdControllersFound
        {
            get { return _adControllersFound; }
            set { OnPropertyChanged(ref _adControllersFound, value, () => AdControllersFound); }
        }

        public bool ShowRetryButton
        {
            get { return _showRetryButton; }
            set { OnPropertyChanged(ref _showRetryButton, value, () => ShowRetryButton); }
        }

        public string AdErrorMessage
        {
            get { return _adErrorMessage; }
            set { OnPropertyChanged(ref _adErrorMessage, value, () => AdErrorMessage); }
        }

        public ReadOnlyObservableCollection<ActiveDirectoryXdSiteViewModel> ActiveDirectoryAddresses { get; private set; }

        public bool ReadingActiveDirectory
        {
            get { return _readingActiveDirectory; }
            set { OnPropertyChanged(ref _readingActiveDirectory, value, () => ReadingActiveDirectory); }
        }

        public ActiveDirectoryXdSiteViewModel CurrentActiveDirectoryAddress
        {
            get { return VdaDataModel.SiteGuid; }
            // No backing field exists here; reads and writes go straight to VdaDataModel.SiteGuid,
            // which the AD lookup also reads for the current site Guid.
            set { OnPropertyChanged(() => VdaDataModel.SiteGuid, value, () => CurrentActiveDirectoryAddress); }
        }

        public ObservableCollection<VdaControllerOption> ComboOptions
        {
            get { return _vdaControllerComboOptions; }
        }

        public string Token
        {
            get { return _token; }
            // Validates before storing. The error message is cleared first, then set to the
            // validator's text on failure, and Next is enabled or disabled to match.
            set
            {
                try
                {
                    AdErrorMessage = null;
                    string err = null;
                    if (CoreUtilities.ValidateVdaWebToken(value, out err))
                    {
                        NextButtonEnabled = true;
                    }
                    else
                    {
                        this.AdErrorMessage = err; // set the error message if not valid; 
                        NextButtonEnabled = false;
                    }
                }
                catch (Exception)
                {
                    NextButtonEnabled = false;
                    // If validation throws, Next stays disabled and the exception propagates
                    // before the new value is stored.
                    throw;
                }
                // An invalid token is still stored, so UpdateNextButtonState and PageValidate
                // re-run the validator rather than trusting a flag.
                OnPropertyChanged(ref _token, value, () => Token);
            }
        }

        public ICommand LearnMoreCommand { get; private set; }

        private void LearnMoreExecute(object obj)
        {
            CoreUtilities.OpenUrl(PageStrings.ControllerPage_Text_WebSocketToken_LearnMore_Url);
        }

        /// <summary>
        /// Runs on every AddressType change. Leaving AD clears any AD error. Choosing AD starts the
        /// lookup only when no sites have been loaded and none is running, so a filled list is
        /// reused.
        /// </summary>
        private void AddressTypeChanged()
        {
            if (AddressType.TypeOfAddress != ControllerAddressType.ActiveDirectory)
            {
                AdErrorMessage = null;
            }
            else if (AddressType.TypeOfAddress == ControllerAddressType.ActiveDirectory &&
                ActiveDirectoryAddresses.Count == 0 && !ReadingActiveDirectory)
            {
                // The flag is set before starting because RunWorkerAsync throws
                // InvalidOperationException if the worker is already busy; the same flag guards
                // the retry command.
                ReadingActiveDirectory = true;
                _adLookupWorker.RunWorkerAsync();
            }

            UpdateNextButtonState();
        }

        /// <summary>
        /// Decides Next per mode. Registry needs at least one address and no edit in progress. AD
        /// needs a non-empty site Guid, and WebSocket needs a valid token.
        /// </summary>
        protected internal override void UpdateNextButtonState()
        {
            if (AddressType == null)
            {
                NextButtonEnabled = false;
                return;
            }

            switch (AddressType.TypeOfAddress)
            {
                // Registry based entry works with automatic controllers discovery - so we shouldn't be enabling the Next button unless we have any controllers
                case ControllerAddressType.RegistryBasedEntry:
                    NextButtonEnabled = AddressesCollection.Count > 0 && !Editing;
                    break;
                case ControllerAddressType.ActiveDirectory:
                    NextButtonEnabled = !CurrentActiveDirectoryAddress.Guid.Equals(Guid.Empty);
                    break;
                case ControllerAddressType.WebSocketVda:
                    NextButtonEnabled = CoreUtilities.ValidateVdaWebToken(Token, out _);
                    break;
                // Covers ConfigureLater and McsProvided, which need no further input on this page.
                default:
                    NextButtonEnabled = true;
                    break;
            }

            // Forces WPF to re-query CanExecute so bound buttons pick up the new state without
            // waiting for input.
            SimpleParameterCommand.InvalidateRequerySuggested();
        }

        public override Result PageActivate(WizardOperation action)
        {
            // Restores values that PageValidate cleared on an earlier visit. For example, leaving
            // in AD mode empties ControllerNames, so on return the saved names are put back;
            // non-empty current values are left alone.
            if (!string.IsNullOrEmpty(_backupControllers) && string.IsNullOrEmpty(InstallationEnvironment.UserPrefs.ControllerNames))
            {
                InstallationEnvironment.UserPrefs.ControllerNames = _backupControllers;
            }

            if (!string.IsNullOrEmpty(_backupFarmGuid) && string.IsNullOrEmpty(InstallationEnvironment.UserPrefs.FarmGuid))
            {
                InstallationEnvironment.UserPrefs.FarmGuid = _backupFarmGuid;
            }

            // At the base class limit, both adding and the add UI are switched off.
            if (AddressesCollection.Count == _maxAddresses)
            {
                AllowAdd = Adding = false;
            }

            TestControllersAsync();

            var shouldShowMcs = false;
            var mpsComponent = InstallationEnvironment.Manager.GetComponent(typeof(MpsComponent));
            if (mpsComponent != null && mpsComponent.AVersionIsInstalled)
            {
                shouldShowMcs = true;
            }
            else
            {
                // Each XDS or RDS group overwrites the flag, so when several match, the last one
                // enumerated decides.
                foreach (var cg in InstallationEnvironment.AvailableInstallationGroups)
                {
                    if (cg is XdsComponentGroup || cg is RdsComponentGroup)
                    {
                        shouldShowMcs = cg.Components.Any(component => component is MpsComponent);
                    }
                }
            }

            if (shouldShowMcs)
            {
                if (!_vdaControllerComboOptions.Any(x => x.TypeOfAddress.Equals(ControllerAddressType.McsProvided)))
                {
                    _vdaControllerComboOptions.Add(new VdaControllerOption(PageStrings.ControllerPage_Combo_MCS, ControllerAddressType.McsProvided));
                }
            }
            else
            {
                if (_vdaControllerComboOptions.Any(x => x.TypeOfAddress.Equals(ControllerAddressType.McsProvided)))
                {
                    // The selection is moved to the registry option before the MCS item is
                    // removed, so the combo never holds a selection missing from its list.
                    if (AddressType.TypeOfAddress == ControllerAddressType.McsProvided)
                    {
                        AddressType = _vdaControllerComboOptions[(int)ControllerAddressType.RegistryBasedEntry];
                    }
                    var mcsOption = _vdaControllerComboOptions.FirstOrDefault(x => x.TypeOfAddress.Equals(ControllerAddressType.McsProvided));
                    if (mcsOption != null)
                    {
                        _vdaControllerComboOptions.Remove(mcsOption);
                    }
                }
            }
            // The web socket option is offered only in XDS or WebSocketVda mode; in any other mode
            // it is withdrawn the same way as MCS.
            if (InstallationEnvironment.UserPrefs.VdaEnvironmentMode != VdaEnvironment.XDS &&
                InstallationEnvironment.UserPrefs.VdaEnvironmentMode != VdaEnvironment.WebSocketVda)
            {
                // if the item was added previously, but later user switches away from XDS mode, we should remove it
                if (_vdaControllerComboOptions.Any(x => x.TypeOfAddress.Equals(ControllerAddressType.WebSocketVda)))
                {
                    if (AddressType.TypeOfAddress == ControllerAddressType.WebSocketVda)
                    {
                        AddressType = _vdaControllerComboOptions[(int)ControllerAddressType.RegistryBasedEntry];
                    }
                    var webSocketVdaOption = _vdaControllerComboOptions.FirstOrDefault(x => x.TypeOfAddress.Equals(ControllerAddressType.WebSocketVda));
                    if (webSocketVdaOption != null)
                    {
                        _vdaControllerComboOptions.Remove(webSocketVdaOption);
                    }
                }

                // During the install via cmd we should check if webSocketToken VDA Machine is supposed to be installed and then add the webSocketToken Component
                if (InstallationEnvironment.InstallationMode == InstallMode.Assisted)
                {
                    // In assisted installs the mode may come from the registry value. A
                    // WebSocketVda value switches the mode and adds the option even though the
                    // mode check above failed.
                    if (RegistryUtilities.CheckRegKeyRegValueExists("Software\\Obrotro\\MetaInstall", "VdaEnvironment")
                        && (VdaEnvironment)RegistryUtilities.GetRegValue("Software\\Obrotro\\MetaInstall", "VdaEnvironment") == VdaEnvironment.WebSocketVda)
                    {
                        InstallationEnvironment.UserPrefs.VdaEnvironmentMode = VdaEnvironment.WebSocketVda;
                        if (!_vdaControllerComboOptions.Any(x => x.TypeOfAddress.Equals(ControllerAddressType.WebSocketVda)))
                        {
                            _vdaControllerComboOptions.Add(new VdaControllerOption(PageStrings.ControllerPage_Combo_WebSocketVda,
                                                                         ControllerAddressType.WebSocketVda));
                        }
                    }
                }
            }
            else
            {
                if (!_vdaControllerComboOptions.Any(x => x.TypeOfAddress.Equals(ControllerAddressType.WebSocketVda)))
                {
                    _vdaControllerComboOptions.Add(new VdaControllerOption(PageStrings.ControllerPage_Combo_WebSocketVda,
                                                                 ControllerAddressType.WebSocketVda));
                }
            }

            // Re-evaluates Next after option changes that may have altered the selection; the
            // extra requery call repeats the one inside UpdateNextButtonState.
            UpdateNextButtonState();
            SimpleParameterCommand.InvalidateRequerySuggested();

            return base.PageActivate(action);
        }

        /// <summary>
        /// Only the AD branch and the Next branches of ConfigureLater, registry and WebSocket reach
        /// their specific handling. Every other path, such as any action in MCS mode or Back in
        /// registry mode, falls to the final else and clears FarmGuid.
        /// </summary>
        public override Result PageValidate(WizardOperation action)
        {
            // The token component is first removed from the first XDS, RDS or RemotePC group. It
            // comes back only when the WebSocket branch validates a token, so leaving that mode
            // drops it.
            foreach (var installationGroup in InstallationEnvironment.AvailableInstallationGroups)
            {
                if (installationGroup is XdsComponentGroup || installationGroup is RdsComponentGroup || installationGroup is RemotePCComponentGroup)
                {
                    installationGroup.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof(WebSocketTokenComponent)));
                    break;
                }
            }
            // Saved before any clearing below so that PageActivate can restore them on the next
            // visit.
            _backupControllers = InstallationEnvironment.UserPrefs.ControllerNames;
            _backupFarmGuid = InstallationEnvironment.UserPrefs.FarmGuid;

            if (AddressType.TypeOfAddress == ControllerAddressType.ActiveDirectory)
            {
                InstallationEnvironment.UserPrefs.ControllerNames = string.Empty; // AD case
            }
            else if (AddressType.TypeOfAddress == ControllerAddressType.ConfigureLater && action == WizardOperation.Next) //when we try to go to next page and missing controller configuration
            {
                var dialogHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                var messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                var buttons = new Collection<string> { PageStrings.Button_Yes, PageStrings.Button_No };
                var answer = messageDialog.ShowMessage(dialogHost, MessageDialogIcon.Information, PageStrings.ConfigureVdaPage_NoDeliveryControllerSpecified, buttons, 1);
                // Answer 0 is the first button, Yes. Any other answer keeps the user on this page.
                if (answer != 0)
                {
                    return Result.LoadCurrentPage;
                }
            }
            else if (AddressType.TypeOfAddress == ControllerAddressType.RegistryBasedEntry && action == WizardOperation.Next)
            {
                InstallationEnvironment.UserPrefs.ControllerNames = AddressesCollectionToString;
                // Returning here skips the final VDAControllerAddressType assignment, though it
                // has no effect when the model is null.
                if (VdaDataModel == null)
                {
                    return base.PageValidate(action);
                }

                VdaDataModel.VDAControllerAddressType = AddressType.TypeOfAddress;

                // Any controller whose test on add failed triggers a confirmation; the user
                // proceeds only by choosing Yes.
                if (VdaDataModel.ControllerAddresses.Any(t => t.TestOnAddSuccess == false))
                {
                    var dialogHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    var messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                    var buttons = new Collection<string> { PageStrings.Button_Yes, PageStrings.Button_No };
                    var answer = messageDialog.ShowMessage(dialogHost, MessageDialogIcon.Information,
                                                           PageStrings.ConfigureVdaPage_FailedToConnectToDeliveryController, buttons, 1);
                    if (answer != 0)
                    {
                        return Result.LoadCurrentPage;
                    }
                }
            }
            else if (AddressType.TypeOfAddress == ControllerAddressType.WebSocketVda && action == WizardOperation.Next)
            {
                string err;
                if (CoreUtilities.ValidateVdaWebToken(Token, out err))
                {
                    // If a webSocketToken VDA Environment Mode has been selected then we should append the component to be installed
                    foreach (var installationGroup in InstallationEnvironment.AvailableInstallationGroups)
                    {
                        if (installationGroup is XdsComponentGroup || installationGroup is RdsComponentGroup || installationGroup is RemotePCComponentGroup)
                        {
                            // Only the first matching group receives the component, mirroring the
                            // single removal at the top of this method.
                            installationGroup.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof(WebSocketTokenComponent)));
                            break;
                        }
                    }
                    InstallationEnvironment.UserPrefs.WebSocketToken = Token;
                }
                // Cleared whether or not the token was valid, so the setter reruns validation and
                // a returning user must enter the token again; the accepted value lives only in
                // UserPrefs.
                Token = null;
            }
            else
            {
                InstallationEnvironment.UserPrefs.FarmGuid = string.Empty; // othe cases
            }

            VdaDataModel.VDAControllerAddressType = AddressType.TypeOfAddress;

            return base.PageValidate(action);
        }

        /// <summary>
        /// Runs on a thread-pool thread and passes the current site Guid so the lookup can resolve
        /// its name.
        /// </summary>
        private void LookupAddressFromAd(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // Locks the wrapper collection so that only one lookup body runs at a time.
            lock (ActiveDirectoryAddresses)
            {
                try
                {
                    doWorkEventArgs.Result = CoreUtilities.LookupActiveDirectorySites(CurrentActiveDirectoryAddress.Guid);
                }
                catch (Exception e)
                {
                    // The exception is returned as the Result instead of thrown, because reading
                    // e.Result after DoWork throws would itself throw in the completed handler.
                    doWorkEventArgs.Result = e;
                }
            }
        }

        /// <summary>
        /// Success yields a Guid-to-site-name dictionary. Failure and an empty dictionary both show
        /// the retry button with a message, and every path resets ReadingActiveDirectory.
        /// </summary>
        private void LookupAddressFromAdCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is Exception)
            {
                ReadingActiveDirectory = false;

                var exception = (Exception)e.Result;
                ShowRetryButton = true;
                // InvalidOperationException is read as the machine or user not being in AD; any
                // other exception is shown with its own message.
                if (exception is InvalidOperationException)
                {
                    AdErrorMessage = PageStrings.ControllerPage_MachineOrUserNotInAd;
                }
                else
                {
                    AdErrorMessage = string.Format(CultureInfo.CurrentCulture,
                                                   PageStrings.ControllerPage_ErrorDuringAdLookup,
                                                   exception.Message);
                }
                // The list is emptied so a later AD selection or retry starts a fresh lookup,
                // since AddressTypeChanged only looks up when the list is empty.
                _writableActiveDirectoryAddresses.Clear();
                AdControllersFound = false;
            }
            else
            {
                var result = (IDictionary<Guid, string>)e.Result;

                string siteName;
                // Refreshes the display name of a site chosen earlier whose Guid still exists in
                // the directory.
                if (!CurrentActiveDirectoryAddress.Guid.Equals(Guid.Empty) &&
                    result.TryGetValue(CurrentActiveDirectoryAddress.Guid, out siteName))
                {
                    CurrentActiveDirectoryAddress.Name = siteName;
                }

                if (result.Count > 0)
                {
                    foreach (var kvp in result)
                    {
                        _writableActiveDirectoryAddresses.Add(new ActiveDirectoryXdSiteViewModel(kvp.Key, kvp.Value));
                        if (CurrentActiveDirectoryAddress.Guid.Equals(kvp.Key))
                        {
                            // Reselects the list's own instance for the matching Guid so the
                            // combo's selected item is reference-equal to an item in its source.
                            CurrentActiveDirectoryAddress = _writableActiveDirectoryAddresses.Last();
                        }
                    }
                    ShowRetryButton = false;
                    AdControllersFound = true;
                }
                else
                {
                    AdControllersFound = false;
                    ShowRetryButton = true;
                    AdErrorMessage = PageStrings.ControllerPage_NoControllersFoundInAD;
                }
            }

            ReadingActiveDirectory = false;
        }

        /// <summary>
        /// Ignored while a lookup is running, which keeps RunWorkerAsync from throwing on a busy
        /// worker.
        /// </summary>
        private void RetryAdSearchExecute(object o)
        {
            if (!ReadingActiveDirectory)
            {
                ReadingActiveDirectory = true;
                _adLookupWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Decides whether this page appears. It never appears during upgrades or a resumed
        /// installation.
        /// </summary>
        public override bool GetPageState()
        {
            if (InstallationEnvironment.Upgrading) return false;

            // Despite the name, this is true when any RDS, XDS or RemotePC group reports
            // Installed.
            var allAreInstalled = BaseDataModel.ComponentGroups.Any(component => (((component.ComponentGroup is RdsComponentGroup) || 
                                                                            (component.ComponentGroup is XdsComponentGroup) || 
                                                                            (component.ComponentGroup is RemotePCComponentGroup) ) && 
                                                                            component.ComponentGroup.InstallationStatus() == InstallState.Installed));

            // The static ServerVdaInstallation flag picks which ICA management component's install
            // check gates the page.
            var agentCom = Obrotro.MetaInstaller.Vda.Components.IcaManagementWS.ServerVdaInstallation 
                ? (InstallationEnvironment.Manager.GetComponent<IcaManagementTS>() as InstallableComponent)
                : (InstallationEnvironment.Manager.GetComponent<IcaManagementWS>() as InstallableComponent); 

            // && binds tighter than ||, so this means (Complete mode and no such group installed)
            // or Assisted mode. For example, Complete mode with XDS installed skips the page.
            if (InstallationEnvironment.InstallationMode == InstallMode.Complete && !allAreInstalled ||
                InstallationEnvironment.InstallationMode == InstallMode.Assisted)
            {
                if (!InstallationEnvironment.UserPrefs.InstallationResuming) 
                {
                    return agentCom.CanInstallOnThisMachine();
                }
            }
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls harmless; the worker is disposed only on the
        /// explicit disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_adLookupWorker != null)
                    {
                        _adLookupWorker.Dispose();
                    }
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Both start empty, so the first PageActivate restores nothing.
        /// </summary>
        private string _backupFarmGuid = string.Empty;
        private string _backupControllers = string.Empty;

        private readonly ObservableCollection<ActiveDirectoryXdSiteViewModel> _writableActiveDirectoryAddresses;
        private readonly BackgroundWorker _adLookupWorker;

        private bool _readingActiveDirectory;
        private bool _adControllersFound;
        private VdaControllerOption _addressType;
        private bool _showRetryButton;
        private string _adErrorMessage;
        private bool _disposed;

        private string _token = string.Empty;

        /// <summary>
        /// Starts with four options in fixed positions: ConfigureLater, RegistryBasedEntry,
        /// ActiveDirectory, McsProvided. PageActivate may remove MCS and append WebSocketVda, while
        /// index lookups elsewhere assume positions match the enum values.
        /// </summary>
        private ObservableCollection<VdaControllerOption> _vdaControllerComboOptions = new ObservableCollection<VdaControllerOption>(new ObservableCollection<VdaControllerOption>
        {
            new VdaControllerOption(PageStrings.ControllerPage_Combo_Later, ControllerAddressType.ConfigureLater),
            new VdaControllerOption(PageStrings.ControllerPage_Combo_Registry_Based, ControllerAddressType.RegistryBasedEntry),
            new VdaControllerOption(PageStrings.ControllerPage_Combo_AD, ControllerAddressType.ActiveDirectory),
            new VdaControllerOption(PageStrings.ControllerPage_Combo_MCS, ControllerAddressType.McsProvided)
        });
    }
}

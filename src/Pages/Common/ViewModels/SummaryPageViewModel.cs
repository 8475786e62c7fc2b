/*
 * Backs the summary page of the installer wizard, which shows what will be installed, upgraded or
 * removed and gates the move past it. The constructor takes read-only views of the data model's
 * collections, reversing the component groups for RemoveAll, and picks the Next button label for
 * the install mode. PageActivate rebuilds the headers, the visibility flags, the
 * controller-failure counts, the deduplicated firewall port strings and finally a flattened
 * screen-reader text, and it can abort early on a VDA pre-check. PageValidate runs only on Next
 * and goes through a fixed chain of pre-checks that may prompt, block or queue removals, then
 * sends controller telemetry, stops services on a VDA upgrade, and for upgrades and uninstalls
 * loops over locking processes before a final confirmation. State is shared through the global
 * InstallationEnvironment, its UserPrefs and the base data model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller;
using Obrotro.MetaInstaller.Analytics;
using Obrotro.MetaInstaller.Exceptions;
using Obrotro.MetaInstaller.UI;
using Obrotro.MetaInstaller.UI.Common.Controls;
using Obrotro.MetaInstaller.UI.Common.Converters;
using Obrotro.MetaInstaller.UI.Controls;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;
using Microsoft.Practices.Unity;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// Each settable property raises change notification through OnPropertyChanged with a lambda
    /// naming the property, so bindings refresh whenever PageActivate reassigns a value.
    /// </summary>
    public class SummaryPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Null means not fetched yet; the Prerequisites getter fills it from BaseDataModel on
        /// first read and keeps it until the setter replaces it.
        /// </summary>
        private ReadOnlyObservableCollection<ComponentViewModel> _prerequisites;
        private bool _rebootNeeded;
        private String _currentStateDescription;
        private string _tcpPorts;
        private string _udpPorts;
        /// <summary>
        /// Captured once in the constructor, whereas PageValidate and PageActivate read
        /// InstallationEnvironment.InstallationMode directly each time they run.
        /// </summary>
        private InstallMode _installMode;
        private bool _configOptionsVisible;
        private bool _optionalComponentsVisible;
        private bool _deliveryControllersVisible;
        private AddressType _addressType;
        private ActiveDirectoryXdSiteViewModel _activeDirectoryAddress;
        private bool _isFailedToConnectToDeliveryController;
        private bool _isVdaMi;
        private string _installSummaryAutomationName;
        private string _additionalComponentsHeader;
        private string _deliveryControllersHeader;

        /// <summary>
        /// The base constructor runs first, so BaseDataModel and the Upgrading flag used below are
        /// already available here.
        /// </summary>
        public SummaryPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel model) : base(mainWindowViewModel, model)
        {
            InstallMode = InstallationEnvironment.InstallationMode;
            VdaMI = CoreUtilities.IsVdaMetaInstaller;
            // For RemoveAll the groups are copied in reverse order into a separate collection, so
            // the summary lists them last-to-first; because it is a copy, later changes to
            // BaseDataModel.ComponentGroups do not show up in this mode.
            if (this.InstallMode == InstallMode.RemoveAll)
            {
                ObservableCollection<ComponentGroupViewModel> reversedComponentsGroupObserableCollection = new ObservableCollection<ComponentGroupViewModel>();
                foreach (var componentsGroup in BaseDataModel.ComponentGroups.Reverse())
                {
                    reversedComponentsGroupObserableCollection.Add(componentsGroup);
                }
                this.ComponentGroups = new ReadOnlyObservableCollection<ComponentGroupViewModel>(reversedComponentsGroupObserableCollection);
            }
            else
            {
                // In the other modes the read-only wrapper views the model's live collection, so
                // additions and removals there are reflected on the page.
                this.ComponentGroups = new ReadOnlyObservableCollection<ComponentGroupViewModel>(BaseDataModel.ComponentGroups);
            }
            // These wrappers stop the page from adding or removing items while still showing
            // changes made to the model's collections.
            this.OptionalComponents = new ReadOnlyObservableCollection<OptionViewModel>(BaseDataModel.OptionalComponents);
            this.ConfigOptions = new ReadOnlyObservableCollection<OptionViewModel>(BaseDataModel.ConfigOptions);
            this.ControllerAddresses = new ReadOnlyObservableCollection<AddressViewModel>(BaseDataModel.ControllerAddresses);
            this.PageTitle = PageStrings.InstallPage_Summary_PageTitle;
            this.NavigationTitle = PageStrings.InstallPage_Summary_NavigationTitle;
            // Modes other than these three leave NextText at whatever the base set; for example
            // Install with Upgrading true shows the upgrade label rather than the install label.
            switch (InstallMode)
            {
                case InstallMode.RemoveAll:
                    NextText = PageStrings.SummaryPage_Remove;
                    break;
                case InstallMode.Repair:
                    NextText = PageStrings.SummaryPage_Reconfigure;
                    break;
                case InstallMode.Install:
                    NextText = Upgrading ? PageStrings.SummaryPage_Upgrade : PageStrings.SummaryPage_Install;
                    break;
            }
        }

        /// <summary>
        /// Set in PageActivate to true when at least one controller address has TestOnAddSuccess
        /// equal to false.
        /// </summary>
        public bool IsFailedToConnectToDeliveryController
        {
            get
            {
                return _isFailedToConnectToDeliveryController;
            }
            set
            {
                OnPropertyChanged(ref _isFailedToConnectToDeliveryController, value, () => IsFailedToConnectToDeliveryController);
            }
        }

        /// <summary>
        /// The getter loads lazily, while PageActivate assigns BaseDataModel.Prerequisites again
        /// through the setter so the binding is notified even when the cache already holds a value.
        /// </summary>
        public ReadOnlyObservableCollection<ComponentViewModel> Prerequisites
        {
            get
            {
                if (this._prerequisites == null)
                {
                    this._prerequisites = this.BaseDataModel.Prerequisites;
                }

                return this._prerequisites;
            }

            set
            {
                OnPropertyChanged(ref this._prerequisites, value, () => this.Prerequisites);
            }
        }

        public ReadOnlyObservableCollection<ComponentGroupViewModel> ComponentGroups { get; private set; }

        /// <summary>
        /// No backing field here: reads and writes go straight to BaseDataModel.Canceled, using the
        /// OnPropertyChanged overload that takes an expression for the target, so the cancel state
        /// lives in the shared model.
        /// </summary>
        public bool Canceled
        {
            get
            {
                return this.BaseDataModel.Canceled;
            }

            set
            {
                OnPropertyChanged(() => this.BaseDataModel.Canceled, value, () => this.Canceled);
            }
        }

        /// <summary>
        /// The private setter means only the constructor assigns the mode, so it does not follow
        /// later changes to InstallationEnvironment.InstallationMode.
        /// </summary>
        public InstallMode InstallMode
        {
            get
            {
                return this._installMode;
            }

            private set
            {
                OnPropertyChanged(ref this._installMode, value, () => this.InstallMode);
            }
        }

        public bool RebootNeeded
        {
            get
            {
                return _rebootNeeded;
            }
            set
            {
                OnPropertyChanged(ref _rebootNeeded, value, () => RebootNeeded);
            }
        }

        public bool VdaMI
        {
            get
            {
                return _isVdaMi;
            }
            set
            {
                OnPropertyChanged(ref _isVdaMi, value, () => VdaMI);
            }
        }

        public String CurrentStateDescription
        {
            get
            {
                return _currentStateDescription;
            }
            set
            {
                OnPropertyChanged(ref _currentStateDescription, value, () => CurrentStateDescription);
            }
        }

        /// <summary>
        /// Holds either the "#HIDE_ME#" marker when no UDP ports apply or the label followed by a
        /// comma-separated list; UpdateInstallSummaryAutomationName tests for the marker without
        /// regard to case.
        /// </summary>
        public string UdpPorts
        {
            get
            {
                return _udpPorts;
            }
            set
            {
                OnPropertyChanged(ref _udpPorts, value, () => UdpPorts);
            }
        }

        /// <summary>
        /// Same format as UdpPorts, built from the TCP ports of the selected firewall options.
        /// </summary>
        public string TcpPorts
        {
            get
            {
                return _tcpPorts;
            }
            set
            {
                OnPropertyChanged(ref _tcpPorts, value, () => TcpPorts);
            }
        }

        /// <summary>
        /// Computed in PageActivate; true only when at least one config option is selected, visible
        /// and marked ShowInSummary.
        /// </summary>
        public bool ConfigOptionsVisible
        {
            get { return _configOptionsVisible; }
            set
            {
                OnPropertyChanged(ref _configOptionsVisible, value, () => ConfigOptionsVisible);
            }
        }

        public bool OptionalComponentsVisible
        {
            get { return _optionalComponentsVisible; }
            set
            {
                OnPropertyChanged(ref _optionalComponentsVisible, value, () => OptionalComponentsVisible);
            }
        }

        public bool DeliveryControllersVisible
        {
            get { return _deliveryControllersVisible; }
            set
            {
                OnPropertyChanged(ref _deliveryControllersVisible, value, () => DeliveryControllersVisible);
            }
        }

        public ReadOnlyObservableCollection<OptionViewModel> ConfigOptions { get; private set; }

        public ReadOnlyObservableCollection<OptionViewModel> OptionalComponents { get; private set; }

        /// <summary>
        /// Copied from VdaDataModel in PageActivate, or RegistryBasedEntry for other data models;
        /// it decides which controller text the screen-reader summary includes and is stored offset
        /// by one in UserPrefs.
        /// </summary>
        public AddressType AddressType
        {
            get { return _addressType; }
            set
            {
                OnPropertyChanged(ref _addressType, value, () => AddressType);
            }
        }

        public ReadOnlyObservableCollection<AddressViewModel> ControllerAddresses { get; private set; }

        /// <summary>
        /// Assigned only when AddressType is ActiveDirectory, so it can keep an earlier value or
        /// stay null in other modes; the summary builder copes with null.
        /// </summary>
        public ActiveDirectoryXdSiteViewModel ActiveDirectoryAddress
        {
            get { return _activeDirectoryAddress; }
            set
            {
                OnPropertyChanged(ref _activeDirectoryAddress, value, () => ActiveDirectoryAddress);
            }
        }

        /// <summary>
        /// Holds the whole summary flattened into one string for screen readers, rebuilt at the end
        /// of every PageActivate.
        /// </summary>
        public string InstallSummaryAutomationName
        {
            get
            {
                return _installSummaryAutomationName;
            }

            set
            {
                OnPropertyChanged(ref _installSummaryAutomationName, value, () => InstallSummaryAutomationName);
            }
        }

        /// <summary>
        /// Recounted on each read with the same three-part filter as OptionalComponentsVisible; for
        /// example three selected options of which one is not visible give 2, and the header reads
        /// "...: (2)".
        /// </summary>
        public int AdditionalComponents
        {
            get
            {
                return OptionalComponents.Count(option => option.IsSelected && option.Visible && option.ShowInSummary);
            }
        }

        public string AdditionalComponentsHeader
        {
            get
            {
                return _additionalComponentsHeader;
            }

            set
            {
                OnPropertyChanged(ref _additionalComponentsHeader, value, () => AdditionalComponentsHeader);
            }
        }

        public string DeliveryControllersHeader
        {
            get
            {
                return _deliveryControllersHeader;
            }

            set
            {
                OnPropertyChanged(ref _deliveryControllersHeader, value, () => DeliveryControllersHeader);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure returns at once, so later checks, the
        /// telemetry and the locked-process scan are skipped for that attempt.
        /// </summary>
        public override Result PageValidate(WizardOperation action)
        {
            Result result;
            bool fUpgrading;
            bool pageValidationPassed;

            // Back and any other operation leave the page with no checks at all.
            if (action != WizardOperation.Next)
            {
                return Result.Success;
            }

            // Combines the per-component upgrade flag from the manager with the overall flag; it
            // is used only at the final gate that decides whether to scan for locking processes.
            fUpgrading = InstallationEnvironment.Manager.UpgradingAnyComponent || InstallationEnvironment.Upgrading;

            // A soft block: OK lets the install go on and records the override in UserPrefs, while
            // Cancel cancels the wizard and disables Next.
            if ((InstallationEnvironment.InstallationMode == InstallMode.Install)
                && CoreUtilities.IsVdaMetaInstaller)
            {
                // check for Media Feature
                pageValidationPassed = CoreUtilities.VdaPreCheckTests(CoreUtilities.VdaPreCheckTestsCase.MediaFeature);
                if (!pageValidationPassed)
                {
                    IDialogHost vdaHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    SimpleMessageViewModel mpErrorModel = new SimpleMessageViewModel(PageStrings.ComponentPage_VdaPreCheckTests_Case1);
                    SimpleMessage mpErrorMessage = new SimpleMessage(mpErrorModel);
                    // True only when the user chose Cancel in the OK/Cancel dialog.
                    bool userCanceled = InstallationEnvironment.Container.Resolve<IMessageDialog>().ShowOkCancelMessage(vdaHost, mpErrorMessage) == MessageDialogButton.Cancel;
                    if (userCanceled)
                    {
                        WizardCanceled();
                        NextButtonEnabled = false;
                        return Result.PrerequisiteFailure;
                    }
                    else
                    {
                        Log.TraceErr("User Override of Windows Media Feature not installed.");
                        InstallationEnvironment.UserPrefs.UserOverridenMediaFeature = true;
                    }
                }
            }

            // A hard block with no override, applied to the VDA installer or the print server
            // product; the user only sees an error and Next is disabled.
            if (InstallationEnvironment.InstallationMode == InstallMode.Install)
            {
                // Check that spooler service is running and set to auto config
                if (CoreUtilities.IsVdaMetaInstaller ||
                    Equals(InstallationEnvironment.Manager.ProductName, ProductName.PrintServer))
                {
                    pageValidationPassed = CoreUtilities.VdaPreCheckTests(CoreUtilities.VdaPreCheckTestsCase.SpoolerService);
                    if (!pageValidationPassed)
                    {
                        //This check is a hard block. Customer to resolve the issue and install again.
                        //Show a message to the customer.
                        IDialogHost vdaHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                        InstallationEnvironment.Container.Resolve<IMessageDialog>().ShowError(vdaHost, PageStrings.ComponentPage_SpoolerNotRunning);
                        NextButtonEnabled = false;
                        Log.TraceErr("Spooler service is not running. Installation is being aborted.");
                        //Go to the install error page and show the exact error..
                        return Result.PrerequisiteFailure;
                    }
                }
            }

            // Here a passing test means the component is present; the acknowledgement flag stops
            // the user from being asked again on later Next clicks once they agreed.
            if (InstallationEnvironment.InstallationMode == InstallMode.Install &&
                !InstallationEnvironment.UserPrefs.RemovePvdAck )
            {
                pageValidationPassed = CoreUtilities.VdaPreCheckTests(CoreUtilities.VdaPreCheckTestsCase.PVD);
                if (pageValidationPassed)
                {
                    IDialogHost hDialogHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    SimpleMessageViewModel mpErrorModel = new SimpleMessageViewModel(PageStrings.ComponentPage_VdaPreCheckTests_PvdInstalled);
                    SimpleMessage mpErrorMessage = new SimpleMessage(mpErrorModel);
                    bool fOverridePvdCheck = InstallationEnvironment.Container.Resolve<IMessageDialog>().ShowOkCancelMessage(hDialogHost, mpErrorMessage) == MessageDialogButton.Cancel;

                    if (fOverridePvdCheck)
                    {
                        WizardCanceled();
                        NextButtonEnabled = false;  // No need for user to press Next.
                        return Result.PrerequisiteFailure;
                    }

                    Log.TraceMsg("User has acknowledged to have PvD removed.");
                    InstallationEnvironment.UserPrefs.RemovePvdAck = true;  // User has acknowledged to have PvD removed, don't need to ask it again.
                    // The context is created on demand so RemovePvdMsi receives a non-null
                    // context.
                    if (InstallationEnvironment.Manager.InstallContext == null)
                    {
                        InstallationEnvironment.Manager.InstallContext = new InstallationContext();
                    }

                    CoreUtilities.RemovePvdMsi(InstallationEnvironment.Manager.InstallContext);
                }
            }

            // Same pattern as the PVD check, with its own acknowledgement flag and removal call.
            if (InstallationEnvironment.InstallationMode == InstallMode.Install &&
                !InstallationEnvironment.UserPrefs.RemoveAppDiskAck)
            {
                pageValidationPassed = CoreUtilities.VdaPreCheckTests(CoreUtilities.VdaPreCheckTestsCase.AppDisk);
                if (pageValidationPassed)
                {
                    IDialogHost appDiskHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    SimpleMessageViewModel appDiskErrorModel = new SimpleMessageViewModel(PageStrings.ComponentPage_VdaPreCheckTests_AppDiskInstalled);
                    SimpleMessage appDiskErrorMessage = new SimpleMessage(appDiskErrorModel);
                    bool fOverridePvdCheck = InstallationEnvironment.Container.Resolve<IMessageDialog>().ShowOkCancelMessage(appDiskHost, appDiskErrorMessage) == MessageDialogButton.Cancel;
                    if (fOverridePvdCheck)
                    {
                        WizardCanceled();
                        NextButtonEnabled = false;
                        return Result.PrerequisiteFailure;
                    }
                    Log.TraceMsg("User has acknowledged to have AppDiskPlugin removed.");
                    InstallationEnvironment.UserPrefs.RemoveAppDiskAck = true;
                    CoreUtilities.RemoveAppDiskPluginMsi(InstallationEnvironment.Manager.InstallContext);
                }
            }

            // A hard block like the spooler check: the user must resolve it and start again.
            if (InstallationEnvironment.InstallationMode == InstallMode.Install && CoreUtilities.IsVdaMetaInstaller)
            {
                // Check that Windows Update service is not running
                pageValidationPassed = CoreUtilities.VdaPreCheckTests(CoreUtilities.VdaPreCheckTestsCase.WindowsUpdateService);
                if (!pageValidationPassed)
                {
                    //This check is a hard block. Customer to resolve the issue and install again.
                    //Show a message to the customer.
                    IDialogHost vdaHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    InstallationEnvironment.Container.Resolve<IMessageDialog>().ShowError(vdaHost, PageStrings.ComponentPage_WindowsUpdateIsRunning);
                    NextButtonEnabled = false;
                    Log.TraceErr("Windows Update service is running. Installation is being aborted.");
                    //Go to the install error page and show the exact error..
                    return Result.PrerequisiteFailure;
                }
            }

            // A hard block raised when the runtime check fails.
            if (InstallationEnvironment.InstallationMode == InstallMode.Install && CoreUtilities.IsVdaMetaInstaller)
            {
                // Check C++ runtime
                pageValidationPassed = CoreUtilities.VdaPreCheckTests(CoreUtilities.VdaPreCheckTestsCase.CppRuntime);
                if (!pageValidationPassed)
                {
                    IDialogHost vdaHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    InstallationEnvironment.Container.Resolve<IMessageDialog>().ShowError(vdaHost, PageStrings.ComponentPage_CppRuntimeIsPartialAndNewer);
                    NextButtonEnabled = false;
                    Log.TraceErr("The C++ runtime is partial installed and its version is newer. Installation is being aborted.");
                    //Go to the install error page and show the exact error..
                    return Result.PrerequisiteFailure;
                }
            }

            // A hard block while the auto-update task check fails.
            if (InstallationEnvironment.InstallationMode == InstallMode.Install && CoreUtilities.IsVdaMetaInstaller)
            {
                // Check if Obrotro Workspace App AutoUpdate Task is running
                pageValidationPassed = CoreUtilities.VdaPreCheckTests(CoreUtilities.VdaPreCheckTestsCase.CwaAutoUpdateTask);
                if (!pageValidationPassed)
                {
                    IDialogHost vdaHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    InstallationEnvironment.Container.Resolve<IMessageDialog>().ShowError(vdaHost, PageStrings.ComponentPage_CwaUpdateIsRunning);
                    NextButtonEnabled = false;
                    Log.TraceErr("Obrotro Workspace App update is running. Installation is being aborted.");
                    //Go to the install error page and show the exact error..
                    return Result.PrerequisiteFailure;
                }
            }

            // Recomputed here as in PageActivate so the telemetry reflects the address list at the
            // moment Next is pressed; for example two of three addresses failing stores 2.
            InstallationEnvironment.UserPrefs.NumControllerFailedToConnect = ControllerAddresses.Count(t => t.TestOnAddSuccess == false);
            InstallationEnvironment.UserPrefs.ControllerAddressType = (int)AddressType + 1;     //AddressType.None = 0, InstallerUserPrefs require AddressType start from 1

            // The event carries the failure count, the offset address type as an invariant decimal
            // string, and a flag that is true only when no controller failed.
            Session.Controller.AddPkgEvent("DDCcfg", "config", ShortName,
                                            InstallationEnvironment.UserPrefs.NumControllerFailedToConnect,
                                            InstallationEnvironment.UserPrefs.ControllerAddressType.ToString("D",CultureInfo.InvariantCulture),
                                            InstallationEnvironment.UserPrefs.NumControllerFailedToConnect == 0);

            // On a VDA upgrade the listed services are stopped first; StopServices gives null on
            // success or the name of the service it could not stop, which is shown to the user
            // before aborting.
            if (CoreUtilities.IsVdaMetaInstaller && InstallationEnvironment.Upgrading)
            {
                string stoppingService = CoreUtilities.StopServices(CoreUtilities.VdaServicesToStop,true);
                if (stoppingService != null)
                {
                    Log.TraceErr("Failed to stop service {0}. Installation is aborting.", stoppingService);
                    IDialogHost summaryPageHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    InstallationEnvironment.Container.Resolve<IMessageDialog>().ShowError(summaryPageHost, string.Format(CultureInfo.CurrentCulture, PageStrings.ComponentPage_ServiceNotStopping, stoppingService));
                    NextButtonEnabled = false;
                    return Result.PrerequisiteFailure;
                }
            }

            // A plain install or reconfigure needs no locked-process scan: for example Install
            // without any upgrade returns here, as does Repair, while an upgrading install or
            // RemoveAll continues.
            if ((!fUpgrading && InstallationEnvironment.InstallationMode != InstallMode.RemoveAll) || InstallationEnvironment.InstallationMode == InstallMode.Repair)
            {
                return Result.Success;
            }

            // For upgrade and uninstall, always try to detect and display locked processes.
            result = TryToDetectAndDisplayLockedProcesses();
            // A cancel from the locked-process dialog is passed on; an upgrade seen only through
            // the manager's per-component flag, with Upgrading false and not RemoveAll, also
            // returns here without the final confirmation.
            if ((result != Result.Success)
                || (!InstallationEnvironment.Upgrading && (InstallationEnvironment.InstallationMode != InstallMode.RemoveAll)))
            {
                return result;
            }

            IDialogHost host = InstallationEnvironment.Container.Resolve<IDialogHost>();
            IMessageDialog message = InstallationEnvironment.Container.Resolve<IMessageDialog>();

            //Ask the user once more before cancelling the upgrade/uninstall.
            string cannotBeCancelledMsg = InstallationEnvironment.Upgrading ? PageStrings.SummaryPage_Upgrade_CannotBeCancelled : PageStrings.SummaryPage_Uninstall_CannotBeCancelled;
            // The last prompt warns that the operation cannot be cancelled once started; choosing
            // Cancel here returns Result.Cancel and leaves NextButtonEnabled unchanged.
            SimpleMessageViewModel model = new SimpleMessageViewModel(cannotBeCancelledMsg);
            SimpleMessage finalMessage = new SimpleMessage(model);
            bool fOverrideBackgroundApps = message.ShowOkCancelMessage(host, finalMessage) == MessageDialogButton.Cancel;
            if (fOverrideBackgroundApps)
            {
                WizardCanceled();
                return Result.Cancel;
            }

            return result;
        }

        /// <summary>
        /// Collects the components of every group, then repeats detection until no must-close
        /// processes remain, showing the dialog on each pass that finds anything.
        /// </summary>
        private Result TryToDetectAndDisplayLockedProcesses()
        {
            List<IInstallableComponent> installableComponents;
            bool isDetectionFinished = false;

            installableComponents = new List<IInstallableComponent>();
            foreach (ComponentGroupViewModel group in ComponentGroups)
            {
                installableComponents.AddRange(group.Components);
            }

            // For example a first pass with one must-close and two warning processes shows the
            // dialog; if the user continues and the next pass finds only warnings, the dialog
            // shows once more and the loop then ends.
            do
            {
                IList<LockingProcessInfo> mustCloseProcesses = null;
                IList<LockingProcessInfo> warningProcesses = null;

                try
                {
                    mustCloseProcesses = LockedResourceHelper.DetectProcessesThatMayCauseInstallationFailure(installableComponents);
                    warningProcesses = LockedResourceHelper.DetectProcessesThatMayCauseAdditionalReboot();
                }
                catch (EntryPointNotFoundException e)
                {
                    // The exception is logged and then treated as nothing to report, so the
                    // install goes ahead.
                    Log.TraceException(e);
                    //On OS older then Vista Restart Manager is absent, and ignoring any errors here is appropriate.
                    return Result.Success;
                }

                if (mustCloseProcesses != null && mustCloseProcesses.Any()
                    || warningProcesses != null && warningProcesses.Any())
                {
                    // A false return from the dialog is treated as a cancel and cancels the whole
                    // wizard.
                    if (!DisplayLockedProcesses(mustCloseProcesses, warningProcesses))
                    {
                        WizardCanceled();
                        return Result.Cancel;
                    }
                }

                // Only must-close processes keep the loop going; warning processes alone never
                // cause another pass.
                if (mustCloseProcesses == null || !mustCloseProcesses.Any())
                {
                    isDetectionFinished = true;
                }
            }
            while (!isDetectionFinished);

            return Result.Success;
        }

        /// <summary>
        /// Builds the background-applications dialog from both lists and returns its result, which
        /// the caller treats as false for a cancel.
        /// </summary>
        private static bool DisplayLockedProcesses(IList<LockingProcessInfo> mustCloseProcesses,
                                            IList<LockingProcessInfo> warningProcesses)
        {
            IDialogHost host = InstallationEnvironment.Container.Resolve<IDialogHost>();
            IMessageDialog message = InstallationEnvironment.Container.Resolve<IMessageDialog>();
            BackgroundApplicationsViewModel backgroundAppsMod = new BackgroundApplicationsViewModel(
                                                                 InstallationEnvironment.Container,
                                                                 PageStrings.BackgroundApps_PageTitle,
                                                                 mustCloseProcesses,
                                                                 warningProcesses);
            return message.Show(host, backgroundAppsMod);
        }

        /// <summary>
        /// The base activation runs first and its result is returned unless the EUEM pre-check
        /// fails, in which case the page jumps to the finished page instead.
        /// </summary>
        public override Result PageActivate(WizardOperation action)
        {
            Result result = base.PageActivate(action);

            // Page Header
            AdditionalComponentsHeader = string.Format("{0}: ({1})", PageStrings.InstallPage_Header_Optional_Components, AdditionalComponents);

            // For other installers the controller header is set only when addresses exist;
            // otherwise it keeps its earlier value, which is null at first.
            if (BaseDataModel.ControllerAddresses.Count > 0)
            {
                DeliveryControllersHeader = PageStrings.InstallPage_Header_Controllers;
            }

            // VDA Addresses are non deterministic, We do not know them a priori.
            if (CoreUtilities.IsVdaMetaInstaller)
            {
                DeliveryControllersHeader = PageStrings.InstallPage_Header_Controllers;
                // Running as the VDA installer requires DataModel to be a VdaDataModel, since the
                // direct cast throws otherwise; only registry-based entries append a count, for
                // example two addresses give "...: (2)".
                if (((VdaDataModel)DataModel).VDAControllerAddressType == AddressType.RegistryBasedEntry)
                {
                    DeliveryControllersHeader = string.Format("{0}: ({1})", PageStrings.InstallPage_Header_Controllers, ControllerAddresses.Count);
                }

                bool isModeRemoveAll = InstallationEnvironment.InstallationMode == InstallMode.RemoveAll;
                bool isModeRepair = InstallationEnvironment.InstallationMode == InstallMode.Repair;
                bool upgradingStatus = InstallationEnvironment.Upgrading || InstallationEnvironment.Manager.UpgradingAnyComponent;
                //PreCheck Case 1
                if (!isModeRepair && (isModeRemoveAll || upgradingStatus))
                {
                    if (!CoreUtilities.VdaPreCheckTests(CoreUtilities.VdaPreCheckTestsCase.EUEM))
                    {
                        // On failure a fresh context replaces any existing one, the exception is
                        // stored on its UI and the model is marked canceled before the abort is
                        // recorded and the page jumps to the finished page.
                        InstallationEnvironment.Manager.InstallContext = new InstallationContext();
                        ComponentInstallException euemException;
                        euemException = new ComponentInstallException(PageStrings.ComponentPage_VdaPreCheckTests_EUEM,
                                                                        string.Empty, //Component Path
                                                                        string.Empty, //Target Install Path
                                                                        0,  // ExitCode
                                                                        PageStrings.ComponentPage_VdaPreCheckTests_EUEM);
                        euemException.ComponentFailureReason = PageStrings.ExceptionPage_CTX215992;
                        euemException.ComponentFailureArticleLink = "https://support.example/article/KB0001?LogAnalyzer";

                        InstallationEnvironment.Manager.InstallContext.UI.Error = euemException;
                        Canceled = true;
                        WizardCanceled();
                        InstallationEnvironment.Manager.InstallContext.RecordInstallAsAborted(euemException);
                        JumpToPage(PageStrings.InstallPage_FinishedInstall_PageTitle);
                        return Result.PrerequisiteFailure;
                    }
                }
            }


            // A soft cast, so other data models get RegistryBasedEntry instead of throwing.
            var dataModel = DataModel as VdaDataModel;
            if (dataModel != null)
            {
                AddressType = dataModel.VDAControllerAddressType;
                if (AddressType == AddressType.ActiveDirectory)
                {
                    ActiveDirectoryAddress = dataModel.SiteGuid;
                }
            }
            else
            {
                AddressType = AddressType.RegistryBasedEntry;
            }

            // Shows the configuration section only if at least one option passes the selected,
            // visible and ShowInSummary filter.
            ConfigOptionsVisible = ConfigOptions.Count(option => option.IsSelected && option.Visible && option.ShowInSummary) != 0;

            // Same filter for optional components; the controller flag after it is false for a VDA
            // installer that is upgrading, removing or using WebSocketVda, and for a DDC installer
            // with no addresses, so a VDA install with registry entries shows it.
            OptionalComponentsVisible = OptionalComponents.Count(option => option.IsSelected && option.Visible && option.ShowInSummary) != 0;

            //Always skip DDC page on Remove and on Upgrade as well
            DeliveryControllersVisible = !((CoreUtilities.IsVdaMetaInstaller && InstallationEnvironment.Upgrading)
                                            || (CoreUtilities.IsVdaMetaInstaller && (AddressType == AddressType.WebSocketVda))
                                            || (CoreUtilities.IsVdaMetaInstaller && (InstallationEnvironment.InstallationMode == InstallMode.RemoveAll))) &&
                                            (!CoreUtilities.IsDdcMetaInstaller || BaseDataModel.ControllerAddresses.Count != 0);

            // The same failure count and offset address type are stored again by PageValidate when
            // Next is pressed.
            IsFailedToConnectToDeliveryController = ControllerAddresses.Any(t => t.TestOnAddSuccess == false);
            InstallationEnvironment.UserPrefs.NumControllerFailedToConnect = ControllerAddresses.Count(t => t.TestOnAddSuccess == false);
            InstallationEnvironment.UserPrefs.ControllerAddressType = (int)AddressType + 1;     //AddressType.None = 0, InstallerUserPrefs require AddressType start from 1

            Log.TraceMsg("DDC Config: failed={0}/{1} ",
                                            InstallationEnvironment.UserPrefs.NumControllerFailedToConnect,
                                            ControllerAddresses.Count);

            // Ports are deduplicated with List.Contains, keeping the order first seen; for example
            // options with UDP ports {a, b} and {b, c} give "a, b, c", and nothing is gathered
            // when automatic firewall configuration is off.
            List<string> udpPorts = new List<string>();
            List<string> tcpPorts = new List<string>();
            if (BaseDataModel.AutomaticFirewallConfig)
            {
                foreach (IFirewallOptionViewModel option in BaseDataModel.FirewallOptions)
                {
                    // Only options the user selected add ports.
                    if (option.IsSelected)  // Display port requirements for user selected components only
                    {
                        foreach (String port in option.UdpPorts)
                        {
                            if (!udpPorts.Contains(port))
                            {
                                udpPorts.Add(port);
                            }
                        }

                        foreach (String port in option.TcpPorts)
                        {
                            if (!tcpPorts.Contains(port))
                            {
                                tcpPorts.Add(port);
                            }
                        }
                    }
                }
            }

            // An empty list stores the "#HIDE_ME#" marker instead of a label with nothing after
            // it.
            this.UdpPorts = udpPorts.Count == 0 ? "#HIDE_ME#" : PageStrings.InstallPage_Summary_UdpPorts + " " + BuildPortsString(udpPorts);
            this.TcpPorts = tcpPorts.Count == 0 ? "#HIDE_ME#" : PageStrings.InstallPage_Summary_TcpPorts + " " + BuildPortsString(tcpPorts);
            // Assigning through the setter refreshes the cache and raises change notification even
            // if the getter had already loaded a value.
            Prerequisites = BaseDataModel.Prerequisites;
            // Must come after the flags, AddressType and port strings are set, because the summary
            // text reads all of them.
            UpdateInstallSummaryAutomationName();
            // Re-enables Next, which the failure paths in PageValidate turn off.
            NextButtonEnabled = true;
            return result;
        }

        /// <summary>
        /// Concatenates labelled sections in display order: install path only for Install,
        /// prerequisites, names of selected component groups, optional components, controllers,
        /// configuration and, except for RemoveAll, firewall ports, then cleans the result for
        /// screen readers.
        /// </summary>
        private void UpdateInstallSummaryAutomationName()
        {
            string textToBeConverted = string.Empty;

            if (this.InstallMode == InstallMode.Install)
            {
                textToBeConverted = string.Format (CultureInfo.CurrentCulture, "{0} {1} ", PageStrings.InstallPage_Header_InstallPath, BaseDataModel.InstallPath);
            }

            // Each section is added only when its collection has items, so an empty section
            // contributes neither its header nor stray text.
            if (this.Prerequisites != null && this.Prerequisites.Any())
            {
                textToBeConverted += PageStrings.InstallPage_Header_Prerequisites + " ";
                textToBeConverted += String.Join(" ", this.Prerequisites.Select(x => x.Name).ToArray());
            }

            if (ComponentGroups != null && ComponentGroups.Any())
            {
                textToBeConverted += " " + PageStrings.InstallPage_Header_Components + " ";
                textToBeConverted += String.Join(" ", ComponentGroups.Where(x => x.IsSelected == true).Select(x => x.Name).ToArray());
            }

            if (OptionalComponentsVisible && OptionalComponents != null && OptionalComponents.Any())
            {
                textToBeConverted += " " + PageStrings.InstallPage_Header_Optional_Components + " ";
                textToBeConverted += String.Join(" ", OptionalComponents.Where(x => x.IsSelected == true && x.Visible == true && x.ShowInSummary == true).Select(x => x.Name).ToArray());
            }

            // The controller section appears for None with a no-controller text, for
            // ActiveDirectory with the site name or empty text when no site is set, and for
            // registry entries only when addresses exist; other types such as WebSocketVda add
            // nothing.
            if (((AddressType == AddressType.None)) ||
                (AddressType == AddressType.ActiveDirectory) ||
                ((AddressType == AddressType.RegistryBasedEntry) && ControllerAddresses.Any()))
            {
                textToBeConverted += " " + PageStrings.InstallPage_Header_Controllers + " ";

                if ((AddressType == AddressType.RegistryBasedEntry) && ControllerAddresses.Any())
                {
                    textToBeConverted += String.Join(" ", ControllerAddresses.Select(x => x.Address).ToArray());
                }
                else if (AddressType == AddressType.ActiveDirectory)
                {
                    textToBeConverted += " " + (ActiveDirectoryAddress?.Name ?? String.Empty);
                }
                else if (AddressType == AddressType.None)
                {
                    textToBeConverted += " " + PageStrings.SummaryPage_NoDeliveryControllerSpecified;
                }
            }

            if (ConfigOptionsVisible && ConfigOptions != null && ConfigOptions.Any())
            {
                textToBeConverted += " " + PageStrings.InstallPage_Header_Configuration + " ";
                textToBeConverted += String.Join(" ", ConfigOptions.Where(x => x.IsSelected == true && x.Visible == true && x.ShowInSummary == true).Select(x => x.Name).ToArray());
            }

            // Requires PageActivate to have set UdpPorts and TcpPorts first, since calling Equals
            // on a null string would throw.
            if (InstallMode != InstallMode.RemoveAll)
            {
                if ((!UdpPorts.Equals("#HIDE_ME#", StringComparison.OrdinalIgnoreCase)) || (!TcpPorts.Equals("#HIDE_ME#", StringComparison.OrdinalIgnoreCase)))
                {
                    textToBeConverted += " " + PageStrings.InstallPage_Header_Firewall + " ";
                    if (!UdpPorts.Equals("#HIDE_ME#", StringComparison.OrdinalIgnoreCase))
                    {
                        textToBeConverted += " " + UdpPorts + " ";
                    }
                    if (!TcpPorts.Equals("#HIDE_ME#", StringComparison.OrdinalIgnoreCase))
                    {
                        textToBeConverted += " " + TcpPorts;
                    }
                }
            }
            // GetCleanText is applied once to the whole concatenated text before it is stored.
            InstallSummaryAutomationName = ScreenReaderTextConverter.GetCleanText(textToBeConverted);
        }

        /// <summary>
        /// Reading Prerequisites through a discard triggers the lazy fetch in the getter, so later
        /// reads return the cached collection.
        /// </summary>
        public override void BackgroundThread()
        {
            _ = Prerequisites;
        }

        /// <summary>
        /// Joins the ports with ", " and no trailing separator, for example ["a", "b", "c"] gives
        /// "a, b, c"; an empty list would give an empty string, though both callers pass only
        /// non-empty lists.
        /// </summary>
        static private string BuildPortsString(IList<string> ports)
        {
            StringBuilder portsBuilder = new StringBuilder();

            for (int i = 0; i < ports.Count; i++)
            {
                portsBuilder.Append(ports[i]);
                if (i != ports.Count - 1)
                {
                    portsBuilder.Append(", ");
                }
            }

            return portsBuilder.ToString();
        }
    }
}

/*
 * Drives a wizard page where the user keeps a list of controller addresses: a draft entry is
 * typed, tested against a WCF endpoint on a background worker, then added, edited, saved or
 * deleted in the data model's ControllerAddresses collection. View commands call the private
 * execute and can-execute pairs; each test sets Testing on the address, runs the DoWork overload
 * of TestAddress off the UI thread, and a completion handler clears Testing and updates the Adding
 * and Editing flags. Those flags and the list count decide whether more entries can be added and
 * whether Next is enabled. For server installs, selection changes on three component groups
 * recompute Enabled and the subtitle through GetPageState.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using Obrotro.MetaInstaller.Server.ComponentGroups;
using Obrotro.MetaInstaller.UI.Controls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.WizardFramework;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Microsoft.Practices.Unity;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;

namespace Obrotro.MetaInstaller.UI.Pages.Server.ViewModels
{
    public class ServerControllerPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Upper bound on the list size: 8 for a VdaDataModel and 20 otherwise; once the count
        /// reaches it, Adding is turned off.
        /// </summary>
        private readonly int _maxAddresses;
        private bool _allowAdd;
        private bool _adding;
        private bool _editing;
        private string _pageDescription;


        private readonly ComponentGroupViewModel controller;
        private readonly ComponentGroupViewModel webStudio;
        private readonly ComponentGroupViewModel desktopDirector;
        /// <summary>
        /// Held while a test worker is set up and started, by both TestAddress(AddressViewModel,
        /// ...) and SaveAddress.
        /// </summary>
        private readonly object _testAddressLock = new object();
        /// <summary>
        /// Raised by TestAddressExecuteComplete with the tested address, or with null when the
        /// worker result was not an AddressViewModel.
        /// </summary>
        internal event OnTestCompletedDelegate OnTestCompleted;
        internal event PageActivateDelegate OnPageActivate;



        public ServerControllerPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel) : base(mainWindowViewModel, dataModel)
        {
            AddCommand = new SimpleParameterCommand(AddAddressExecute, AddAddressCanExecute);
            DeleteCommand = new SimpleParameterCommand(DeleteAddress);
            EditCommand = new SimpleParameterCommand(EditAddress, EditAddressCanExecute);
            SaveCommand = new SimpleParameterCommand(SaveAddress, SaveAddressCanExecute);
            TestCommand = new SimpleParameterCommand(TestAddressExecute, TestAddressCanExecute);

            CurrentRegistryBasedAddress = new AddressViewModel();
            // The draft gets Index 0 when the list is empty and -1 otherwise; DeleteAddress sets 0
            // again when the list becomes empty.
            if (BaseDataModel.ControllerAddresses.Count == 0)
            {
                CurrentRegistryBasedAddress.Index = 0;
            }
            else
            {
                CurrentRegistryBasedAddress.Index = -1;
            }

            Adding = true;
            Editing = false;
            if (dataModel is VdaDataModel)
            {
                _maxAddresses = 8;
            }
            else
            {
                _maxAddresses = 20;
            }

            PageTitle = PageStrings.ControllerPage_PageTitle;
            NavigationTitle = PageStrings.ControllerPage_NavigationTitle;
            PageDescription = PageStrings.ControllerPage_Server_StudioAndDirector_SubTitle;

            // Any list change, and any change of Editing, recalculates NextButtonEnabled, so
            // entering edit mode disables Next at once.
            RegistryBasedAddresses.CollectionChanged += (sender, eventArgs) => UpdateNextButtonState();
            RegisterOnPropertyChangedHandler(() => Editing, UpdateNextButtonState);

            // Other data models return here, leaving Controller, WebStudio and DesktopDirector
            // null and Enabled unassigned by the constructor; later code null-checks these groups.
            if (!(dataModel is ServerDataModel)) return;
            try
            {
                // Single throws when a group type is missing or appears more than once; the catch
                // only logs, so any field after the failing lookup stays null and GetPageState
                // takes its fallback branch.
                controller = BaseDataModel.ComponentGroups.Single(x => x.ComponentGroup is BrokerServicesComponentGroup);
                webStudio = BaseDataModel.ComponentGroups.Single(x => x.ComponentGroup is WebStudioComponentGroup);
                desktopDirector = BaseDataModel.ComponentGroups.Single(x => x.ComponentGroup is DmcComponentGroup);
                // Selecting or clearing any of the three groups re-runs GetPageState, which also
                // rewrites PageDescription.
                RegisterOnPropertyChangedHandler(() => Controller.IsSelected, () => { Enabled = GetPageState(); });
                RegisterOnPropertyChangedHandler(() => WebStudio.IsSelected, () => { Enabled = GetPageState(); });
                RegisterOnPropertyChangedHandler(() => DesktopDirector.IsSelected, () => { Enabled = GetPageState(); });
            }
            catch (Exception)
            {
                Log.TraceErr("ServerControllerPageViewModel: One or more server component groups not found.");
            }

            Enabled = GetPageState();
        }

        private void AddAddressExecute(object item)
        {
            // Trimming before the test means the tested address and the one later copied into the
            // list carry no surrounding whitespace.
            CurrentRegistryBasedAddress.Address = CurrentRegistryBasedAddress.Address.Trim();
            TestAddress(CurrentRegistryBasedAddress, TestAddressOnAddComplete);
        }

        /// <summary>
        /// Completion handler shared by the add and save flows; when the result is not an
        /// AddressViewModel, the draft's Testing and Editing flags are cleared instead.
        /// </summary>
        private void TestAddressOnAddComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            var addresViewModel = e.Result as AddressViewModel;

            if (addresViewModel == null)
            {
                CurrentRegistryBasedAddress.Testing = false;
                CurrentRegistryBasedAddress.Editing = false;
            }
            else
            {
                addresViewModel.Testing = false;
                addresViewModel.Editing = false;
            }

            // Editing set means this test came from SaveAddress on an existing entry: edit mode
            // ends, and add mode returns only when the list is below the maximum; otherwise the
            // draft is appended.
            if (Editing)
            {
                Editing = false;
                if (RegistryBasedAddresses.Count < _maxAddresses)
                {
                    Adding = true;
                    BaseDataModel.UpdateControllerString(null, null);
                }
            }
            else
            {
                // Reset model and properties and take address from textbox
                RegistryBasedAddresses.Add(new AddressViewModel { Address = CurrentRegistryBasedAddress.Address, TestSuccess = CurrentRegistryBasedAddress.TestOnAddSuccess, TestOnAddSuccess = CurrentRegistryBasedAddress.TestOnAddSuccess, Index = RegistryBasedAddresses.Count + 1 });
                // The appended entry takes both success flags from the draft's TestOnAddSuccess
                // and Index as the count before insertion plus one, so with two entries the new
                // one gets 3; the draft is then reset for the next address.
                CurrentRegistryBasedAddress.Index = -1;
                CurrentRegistryBasedAddress.Address = string.Empty;
            }

            // Max addresses reached, stop adding
            if (RegistryBasedAddresses.Count == _maxAddresses)
            {
                Adding = false;
            }

            // Make the command binding evaluate the CanExecute method of the add command.
            SimpleParameterCommand.InvalidateRequerySuggested();
        }

        /// <summary>
        /// After a removal, add mode reopens only when below the maximum and no entry is being
        /// edited; with a maximum of 8 and 8 entries, one delete leaves 7 and sets Adding.
        /// </summary>
        private void DeleteAddress(object item)
        {
            var addressViewModel = item as AddressViewModel;
            if (addressViewModel == null) return;
            RegistryBasedAddresses.Remove(addressViewModel);

            if (RegistryBasedAddresses.Count == 0)
            {
                CurrentRegistryBasedAddress.Index = 0;
            }

            if (RegistryBasedAddresses.Count >= _maxAddresses || Editing) return;
            Adding = true;
        }

        /// <summary>
        /// Hides the add row, puts the page in edit mode and marks the entry editable; the
        /// page-level Editing also blocks Next.
        /// </summary>
        private void EditAddress(object item)
        {
            var addresViewModel = item as AddressViewModel;
            if (addresViewModel == null) return;
            Adding = false;
            Editing = true;
            addresViewModel.Editing = true;
        }

        /// <summary>
        /// Re-tests an edited entry with the same steps as the TestAddress overload but always
        /// completes in TestAddressOnAddComplete, whose Editing branch ends edit mode; null or
        /// empty addresses are ignored.
        /// </summary>
        private void SaveAddress(object item)
        {
            var addressViewModel = item as AddressViewModel;
            if (addressViewModel == null || string.IsNullOrEmpty(addressViewModel.Address))
                return;

            lock (_testAddressLock)
            {
                addressViewModel.TestSuccess = null;
                addressViewModel.TestOnAddSuccess = null;
                addressViewModel.Testing = true;

                if (addressViewModel.Address == null) return;
                using (var bw = new BackgroundWorker())
                {
                    bw.DoWork += TestAddress;
                    bw.RunWorkerCompleted += TestAddressOnAddComplete;
                    bw.RunWorkerAsync(addressViewModel);
                }
            }
        }

        private void TestAddressExecute(object item)
        {
            // Completion goes to TestAddressExecuteComplete, which only clears Testing and raises
            // OnTestCompleted, leaving Adding and Editing untouched.
            TestAddress((AddressViewModel)item, TestAddressExecuteComplete);
        }

        private void TestAddressExecuteComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            var addressViewModel = e.Result as AddressViewModel;

            if (addressViewModel == null)
            {
                CurrentRegistryBasedAddress.Testing = false;
            }
            else
            {
                addressViewModel.Testing = false;
            }

            OnTestCompleted?.Invoke(addressViewModel);
        }

        /// <summary>
        /// Worker body, run off the UI thread. Result is set to the argument first so completion
        /// handlers receive the address even after the early return. With the controller component
        /// selected, an address equal to the local machine's FQDN, ignoring case, passes without a
        /// network test.
        /// </summary>
        private void TestAddress(object sender, DoWorkEventArgs e)
        {
            var addressViewModel = (AddressViewModel)e.Argument;
            e.Result = e.Argument;

            if (Controller != null && (Controller.IsSelected && string.Equals(addressViewModel.Address, CoreUtilities.GetFqdnForLocalhost(), StringComparison.OrdinalIgnoreCase)))
            {
                addressViewModel.TestSuccess = true;
                addressViewModel.TestOnAddSuccess = true;
                addressViewModel.ErrorMessage = string.Empty;
                return;
            }

            string errorMessage;

            // WCF port always for Server - If not specified, default to 80.
            var wcfPortNumber = InstallationEnvironment.UserPrefs.WcfPort.HasValue ? InstallationEnvironment.UserPrefs.WcfPort.Value : 80;

            // Both success flags get the same value, true only when the WCF test returns
            // Successful, and the test's error message is stored in either case.
            addressViewModel.TestSuccess = addressViewModel.TestOnAddSuccess = CoreUtilities.TestAddressWcf(addressViewModel.Address, wcfPortNumber, out errorMessage, false) == CoreUtilities.TestAddressResult.Successful;
            addressViewModel.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Add is allowed only when the draft is not under test, is non-blank after trimming, and
        /// no listed address equals the trimmed draft ignoring case; for example "ddc01" is refused
        /// while "DDC01" is listed.
        /// </summary>
        private bool AddAddressCanExecute(object item)
        {
            if (!CurrentRegistryBasedAddress.Testing && ValidateAddress(CurrentRegistryBasedAddress.Address) && RegistryBasedAddresses.Where(address => address.Address.ToUpperInvariant() == CurrentRegistryBasedAddress.Address.Trim().ToUpperInvariant()).Count() == 0)
            {
                return true;
            }

            return false;
        }

        private bool EditAddressCanExecute(object arg)
        {
            // Allowed when no entry is being edited and, while in add mode, the draft is not under
            // test.
            return !Editing && (!Adding || !CurrentRegistryBasedAddress.Testing);
        }

        private bool SaveAddressCanExecute(object item)
        {
            var addressViewModel = item as AddressViewModel;

            // The duplicate check compares trimmed, upper-cased text but skips any entry whose
            // Address is the same string instance, so the entry being edited is not counted as its
            // own duplicate.
            return addressViewModel != null && !addressViewModel.Testing && ValidateAddress(addressViewModel.Address) && RegistryBasedAddresses.Where(address => address.Address.Trim().ToUpperInvariant() == addressViewModel.Address.Trim().ToUpperInvariant() && !ReferenceEquals(address.Address, addressViewModel.Address)).Count() == 0;
        }

        private bool TestAddressCanExecute(object item)
        {
            var addressViewModel = item as AddressViewModel;

            return addressViewModel != null && (!addressViewModel.Testing && ValidateAddress(addressViewModel.Address));
        }

        /// <summary>
        /// Returns the data model's own collection, so every add or remove here changes what the
        /// data model holds.
        /// </summary>
        public ObservableCollection<AddressViewModel> RegistryBasedAddresses => BaseDataModel.ControllerAddresses;

        public ComponentGroupViewModel Controller => controller;

        public ComponentGroupViewModel WebStudio => webStudio;

        public ComponentGroupViewModel DesktopDirector => desktopDirector;
        public AddressViewModel CurrentRegistryBasedAddress { get; private set; }

        public bool AllowAdd
        {
            get => _allowAdd;
            set => OnPropertyChanged(ref _allowAdd, value, () => AllowAdd);
        }

        public bool Adding
        {
            get => _adding;
            set => OnPropertyChanged(ref _adding, value, () => Adding);
        }

        public bool Editing
        {
            get => _editing;
            set => OnPropertyChanged(ref _editing, value, () => Editing);
        }

        public string PageDescription
        {
            get => _pageDescription;
            set => OnPropertyChanged(ref _pageDescription, value, () => PageDescription);
        }

        public SimpleParameterCommand AddCommand { get; set; }

        public SimpleParameterCommand DeleteCommand { get; set; }

        public SimpleParameterCommand EditCommand { get; set; }

        public SimpleParameterCommand SaveCommand { get; set; }

        public SimpleParameterCommand TestCommand { get; set; }

        protected virtual void UpdateNextButtonState()
        {
            // Next needs no edit in progress, plus at least one address whenever the Web Studio
            // group exists and is selected.
            NextButtonEnabled = !Editing && (WebStudio == null || !WebStudio.IsSelected || RegistryBasedAddresses.Any());
        }

        public static bool ValidateAddress(string address)
        {
            if (address == null) return false;
            // Whitespace-only input is rejected because it is trimmed before the emptiness check.
            address = address.Trim();
            return !string.IsNullOrEmpty(address);
        }
        /// <summary>
        /// Starts one background test per stored address; each finishes in
        /// TestAddressExecuteComplete and raises OnTestCompleted for that address.
        /// </summary>
        public void TestControllersAsync()
        {
            if (BaseDataModel.ControllerAddresses == null) return;
            foreach (var controllerAddress in BaseDataModel.ControllerAddresses)
            {
                TestAddressExecute(controllerAddress);
            }
        }

        /// <summary>
        /// Decides whether the page is enabled. Upgrades return false before the subtitle changes.
        /// Studio alone gives the Studio subtitle, Director alone the Director one, and both give
        /// the combined one because that assignment runs last.
        /// </summary>
        public override bool GetPageState()
        {
            if (InstallationEnvironment.Upgrading)
                return false;

            if (webStudio?.IsSelected == true)
            {
                PageDescription = PageStrings.ControllerPage_Server_Studio_SubTitle;
            }

            if (desktopDirector?.IsSelected == true)
            {
                PageDescription = PageStrings.ControllerPage_Server_Director_SubTitle;
            }

            if (webStudio?.IsSelected == true && desktopDirector?.IsSelected == true)
            {
                PageDescription = PageStrings.ControllerPage_Server_StudioAndDirector_SubTitle;
            }

            if (webStudio != null && desktopDirector != null && controller != null)
            {
                // With all three groups found, the page is enabled in Install mode when Web Studio
                // is selected, or Director is selected without the controller.
                return InstallationEnvironment.InstallationMode == InstallMode.Install && (webStudio.IsSelected || (desktopDirector.IsSelected && !controller.IsSelected));
            }

            // Fallback when any group is missing: the stored addresses are re-tested and only the
            // install mode decides.
            TestControllersAsync();
            return InstallationEnvironment.InstallationMode == InstallMode.Install;
        }

        public override Result PageActivate(WizardOperation action)
        {
            // With the controller component selected and no addresses yet, the local FQDN is
            // seeded as an already-passed entry with Index 1, matching the shortcut in the worker
            // body.
            if(Controller != null && Controller.IsSelected && !RegistryBasedAddresses.Any())
            {
                RegistryBasedAddresses.Add(new AddressViewModel
                {
                    Address = CoreUtilities.GetFqdnForLocalhost(),
                    TestSuccess = true,
                    TestOnAddSuccess = true,
                    Index = 1
                });
            }

            UpdateNextButtonState();
            OnPageActivate?.Invoke();

            return base.PageActivate(action);
        }
        /// <summary>
        /// Both result flags are reset to null and Testing is set before the worker starts, so the
        /// can-execute checks that read Testing disable the commands for the duration of the test.
        /// </summary>
        private void TestAddress(AddressViewModel addressViewModel, RunWorkerCompletedEventHandler completedHandler)
        {
            lock (_testAddressLock)
            {
                addressViewModel.TestSuccess = null;
                addressViewModel.TestOnAddSuccess = null;
                addressViewModel.Testing = true;

                if (addressViewModel.Address == null) return;
                using (var bw = new BackgroundWorker())
                {
                    bw.DoWork += TestAddress;
                    bw.RunWorkerCompleted += completedHandler;
                    bw.RunWorkerAsync(addressViewModel);
                }
            }
        }

        /// <summary>
        /// Static text-input handler: when the typed text occurs in the character literal, the
        /// input is marked handled so it is not inserted, and an invalid-entry error is shown
        /// through dialog services resolved from the container.
        /// </summary>
        public static void AddressTextBoxInputValidate(object sender, TextCompositionEventArgs e)
        {
            if ("{|}~[\\]^':;<=>?&@!\"#$%^`()+/,".Contains(e.Text))
            {
                e.Handled = true;

                var dialogHostService = InstallationEnvironment.Container.Resolve<IDialogHost>();
                var messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                messageDialog.ShowError(dialogHostService, PageStrings.ControllerPage_InvalidEntry);
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// On Next or Finish with text still in the draft, the user is asked whether to add it. On
        /// yes it is added if AddAddressCanExecute passes, with the test and append finishing later
        /// on the worker; otherwise an error is shown and validation fails. On no the page
        /// validates normally.
        /// </summary>
        public override Result PageValidate(WizardOperation action)
        {
            if (action != WizardOperation.NextOrFinish || string.IsNullOrEmpty(CurrentRegistryBasedAddress.Address)) return base.PageValidate(action);

            var dialogHostService = InstallationEnvironment.Container.Resolve<IDialogHost>();
            var messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();

            if (messageDialog.ShowQuestion(dialogHostService, PageStrings.ControllerPage_QuestionAdd))
            {
                if (AddAddressCanExecute(null))
                    AddCommand.Execute(null);
                else
                {
                    messageDialog.ShowError(dialogHostService, PageStrings.ControllerPage_QuestionError);
                    return Result.Failure;
                }
            }

            return base.PageValidate(action);
        }
        /// <summary>
        /// Signatures for the page-activation and test-completion events raised above.
        /// </summary>
        internal delegate void PageActivateDelegate();
        internal delegate void OnTestCompletedDelegate(AddressViewModel addressViewModel);
    }
}

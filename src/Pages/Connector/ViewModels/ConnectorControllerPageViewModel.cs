namespace Obrotro.MetaInstaller.UI.Pages.Connector.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;

    using Obrotro.MetaInstaller.UI.Common.Commands;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.ConnectorComponents.ComponentGroups;
    using Obrotro.MetaInstaller.UI.Controls;
    using Obrotro.MetaInstaller.WizardFramework;

    /// <summary>
    /// Implements a view model for the controller address page.
    /// </summary>
    public class ConnectorControllerPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Upper bound on controller addresses. When the list reaches it, Adding is switched off
        /// until a delete or save brings the count below it.
        /// </summary>
        private const int MaxDDC = 8;

        private bool _allowAdd;

        private bool _adding;

        private readonly int _maxAddresses;

        private bool _editing;

        private ComponentGroupViewModel _connector;

        private readonly object _testAddressLock = new object();

        /// <summary>
        /// Initializes a new instance of the ConnectorControllerPageViewModel class
        /// </summary>
        /// <param name="mainWindowViewModel">
        /// Main window view model
        /// </param>
        /// <param name="dataModel">
        /// The data Model
        /// </param>
        public ConnectorControllerPageViewModel(MainWindowViewModel mainWindowViewModel, ConnectorDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            this.AddCommand = new SimpleParameterCommand(this.AddAddress, this.AddAddressCanExecute);
            this.DeleteCommand = new SimpleParameterCommand(this.DeleteAddress);
            this.EditCommand = new SimpleParameterCommand(this.EditAddress, this.EditAddressCanExecute);
            this.SaveCommand = new SimpleParameterCommand(this.SaveAddress, this.SaveAddressCanExecute);
            this.TestCommand = new SimpleParameterCommand(this.TestAddress, this.TestAddressCanExecute);
            this.CurrentRegistryBasedAddress = new AddressViewModel();
            // Index 0 marks the entry row as the first address when the list is empty, and -1
            // otherwise. DeleteAddress restores 0 when the list empties again.
            this.CurrentRegistryBasedAddress.Index = this.BaseDataModel.ControllerAddresses.Count == 0 ? 0 : -1;
            this.Adding = true;
            this.Editing = false;
            this._maxAddresses = MaxDDC;

            this.PageTitle = Resources.PageStrings.ControllerPage_PageTitle;
            this.NavigationTitle = Resources.PageStrings.ControllerPage_NavigationTitle;
            // The Next button depends on both the list count and Editing, so a change to either
            // re-evaluates it.
            this.RegistryBasedAddresses.CollectionChanged += (sender, eventArgs) => this.UpdateNextButtonState();
            this.RegisterOnPropertyChangedHandler(() => this.Editing, this.UpdateNextButtonState);

            try
            {
                // Single throws when there is no connector group or more than one. The exception
                // is only logged, leaving Controller null.
                this._connector = this.BaseDataModel.ComponentGroups.Single(x => x.ComponentGroup is ConnectorComponentGroup);
            }
            catch (Exception)
            {
                Log.TraceErr("ConnectorControllerPageViewModel: One or more Connector component groups not found.");
            }
        }

        /// <summary>
        /// Adds a DDC to the table.
        /// </summary>
        /// <param name="item">
        /// The AddressViewModel that is the new DDC address. 
        /// </param>
        private void AddAddress(object item)
        {
            // Trimmed before testing, so the stored entry and later duplicate checks use text
            // without surrounding spaces.
            this.CurrentRegistryBasedAddress.Address = this.CurrentRegistryBasedAddress.Address.Trim();

            var address = this.CurrentRegistryBasedAddress;

            // Shares the lock with TestAddress(object). The lock covers only resetting the flags
            // and starting the worker, not the test itself.
            lock (this._testAddressLock)
            {
                // Null results mean "not tested yet". Testing stays true until the completion
                // handler clears it.
                address.TestSuccess = null;
                address.TestOnAddSuccess = null;
                address.Testing = true;

                /* prevent if address is null - this can happen if testing throws an exception */
                if (address.Address == null)
                {
                    return;
                }

                using (var worker = new BackgroundWorker())
                {
                    worker.DoWork += this.TestAddress;
                    // The entry is added only in this completion handler, so it is appended after
                    // the test ends, whether the test passed or failed.
                    worker.RunWorkerCompleted += this.TestAddressOnAddComplete;
                    worker.RunWorkerAsync(address);
                }
            }
        }

        /// <summary>
        /// Handles when the controller address tests against a connection.
        /// </summary>
        /// <param name="sender">
        /// The sender object.
        /// </param>
        /// <param name="e">
        /// The RunWorkerCompletedEventArgs.
        /// </param>
        private void TestAddressOnAddComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result holds the address that DoWork received. The fallback clears Testing on the
            // entry row instead.
            var address = e.Result as AddressViewModel;
            if (address == null)
            {
                this.CurrentRegistryBasedAddress.Testing = false;
            }
            else
            {
                address.Testing = false;
            }

            // A copy of the entry row is added, so the row can be reused for the next address.
            // Index is 1-based: with 2 entries already present, the new one gets 3. Only
            // TestOnAddSuccess is carried over, not TestSuccess.
            this.RegistryBasedAddresses.Add(
                new AddressViewModel
                {
                    Address = this.CurrentRegistryBasedAddress.Address,
                    TestOnAddSuccess = this.CurrentRegistryBasedAddress.TestOnAddSuccess,
                    Index = this.RegistryBasedAddresses.Count + 1
                });

            // Resets the entry row to blank, as a non-first address.
            this.CurrentRegistryBasedAddress.Index = -1;
            this.CurrentRegistryBasedAddress.Address = string.Empty;

            // Equality is enough because adding is disabled once the count reaches the limit. The
            // 8th entry turns Adding off.
            if (this.RegistryBasedAddresses.Count == this._maxAddresses)
            {
                this.Adding = false;
            }
        }

        /// <summary>
        /// Deletes a DDC from the table.  
        /// </summary>
        /// <param name="item">
        /// The AddressViewModel to be deleted.
        /// </param>
        private void DeleteAddress(object item)
        {
            var address = item as AddressViewModel;
            if (address != null)
            {
                this.RegistryBasedAddresses.Remove(address);

                // With no entries left, the entry row again counts as the first address, matching
                // the constructor.
                if (this.RegistryBasedAddresses.Count == 0)
                {
                    this.CurrentRegistryBasedAddress.Index = 0;
                }

                // if adding isn't already true and we are under the maximum number of address set adding to true.
                if (this.RegistryBasedAddresses.Count < this._maxAddresses && !this.Editing)
                {
                    this.Adding = true;
                }
            }
        }

        /// <summary>
        /// Allows the address to be edited in datatable.  
        /// </summary>
        /// <param name="item">
        /// The AddressViewModel to be edited.
        /// </param>
        private void EditAddress(object item)
        {
            var address = item as AddressViewModel;
            if (address != null)
            {
                // Only one mode at a time: editing hides adding. Editing also disables Next and
                // further edits through EditAddressCanExecute.
                this.Adding = false;
                this.Editing = true;
                address.Editing = true;
            }
        }

        /// <summary>
        /// Saves the address edits in table. 
        /// </summary>
        /// <param name="item">
        /// The AddressViewModel to be edited.
        /// </param>
        private void SaveAddress(object item)
        {
            var address = item as AddressViewModel;
            // A null or empty address is not saved, and edit mode stays on.
            if (address == null || string.IsNullOrEmpty(address.Address))
            {
                return;
            }

            address.Editing = false;
            this.Editing = false;

            // if adding isn't already true and we are under the maximum number of address set adding to true.
            if (this.RegistryBasedAddresses.Count < this._maxAddresses)
            {
                this.Adding = true;
                this.BaseDataModel.UpdateControllerString();
            }
        }

        /// <summary>
        /// Handles when the controller address tests against a connection.
        /// </summary>
        /// <param name="item">
        /// The address to test
        /// </param>
        private void TestAddress(object item)
        {
            // Through TestCommand the cast holds, because TestAddressCanExecute accepts only
            // AddressViewModel items.
            var address = (AddressViewModel)item;

            lock (this._testAddressLock)
            {
                address.TestSuccess = null;
                address.TestOnAddSuccess = null;
                address.Testing = true;

                /* prevent if address is null - this can happen if testing throws an exception */
                if (address.Address == null)
                {
                    return;
                }

                using (var worker = new BackgroundWorker())
                {
                    worker.DoWork += this.TestAddress;
                    // Unlike the add path, completion only clears Testing; the address list is not
                    // changed.
                    worker.RunWorkerCompleted += this.TestAddressComplete;
                    worker.RunWorkerAsync(address);
                }
            }
        }

        /// <summary>
        /// Handles when the controller address tests against a connection.
        /// </summary>
        /// <param name="sender">
        /// The sender object.
        /// </param>
        /// <param name="e">
        /// The RunWorkerCompletedEventArgs.
        /// </param>
        private void TestAddressComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            var address = e.Result as AddressViewModel;
            if (address == null)
            {
                this.CurrentRegistryBasedAddress.Testing = false;
                return;
            }

            address.Testing = false;
        }

        /// <summary>
        /// Tests an address for validity.
        /// </summary>
        /// <param name="sender">
        /// The sender object.
        /// </param>
        /// <param name="e">
        /// The DoWorkEventArgs.
        /// </param>
        private void TestAddress(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. Result is set first so the completion handler receives
            // the address. Both success flags get the same outcome.
            var address = (AddressViewModel)e.Argument;
            e.Result = e.Argument;
            address.TestOnAddSuccess = address.TestSuccess = TestAddress(address.Address, out var errorMessage) == CoreUtilities.TestAddressResult.Success;
            address.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Does the testing of the address supplied.
        /// </summary>
        /// <param name="address">
        /// The address to test.
        /// </param>
        /// <param name="errorMessage">
        /// OUT errorMessage.  Error message will be empty ("") when testAddressResult is TestAddressResult.Success.
        /// testAddressResult will be TestAddressResult.Success when the test is successful.
        /// </param>
        /// <returns>
        /// TestAddressResult
        /// </returns>
        public static CoreUtilities.TestAddressResult TestAddress(string address, out string errorMessage)
        {
            CoreUtilities.TestAddressResult testAddressResult;

            // First test the address to get the controller withot the port number.
            if (CoreUtilities.ValidateAddress(address, out errorMessage, out var controller, out testAddressResult, false))
            {
                return testAddressResult;
            }

            // Falls back to port 443 when no connector port preference is set.
            int port = InstallationEnvironment.UserPrefs.ConnectorPort ?? 443;

            // Now test if we can ping the controller to see if the Connector is there.
            return PingController(controller, port, out errorMessage);
        }

        /// <summary>
        /// Does the testing of the address supplied.
        /// </summary>
        /// <param name="host">
        /// The address to test.
        /// </param>
        /// <param name="port">
        /// The port to test.
        /// </param>
        /// <param name="errorMessage">
        /// OUT errorMessage.  Error message will be empty ("") when testAddressResult is TestAddressResult.Success.
        /// testAddressResult will be TestAddressResult.Success when the test is successful.
        /// </param>
        /// <returns>
        /// TestAddressResult
        /// </returns>
        private static CoreUtilities.TestAddressResult PingController(string host, int port, out string errorMessage)
        {
            // The message stays empty on every path, including failures. Callers learn about a
            // failure only from the returned result.
            errorMessage = string.Empty;

            string uri = ConvertFdqnToUri(host, port);

            using (var client = new WebClient())
            {
                try
                {
                    // Any successful response counts as reachable, and the body is ignored. A
                    // WebException maps to AddressFailure; any other exception maps to
                    // InternalError.
                    client.DownloadString(uri);
                }
                catch (WebException e)
                {
                   Log.TraceException(e);
                    return CoreUtilities.TestAddressResult.AddressFailure;
                }
                catch (Exception e)
                {
                    Log.TraceException(e);
                    return CoreUtilities.TestAddressResult.InternalError;
                }
            }

            return CoreUtilities.TestAddressResult.Success;
        }

        /// <summary>
        /// Convert a fdqn of a controller an HTTPS address ready to be pinged.
        /// </summary>
        /// <param name="fdqn">
        /// The FQDN.
        /// </param>
        /// <param name="port">
        /// The port of the controller.
        /// </param>
        /// <returns>
        /// The address of the controller.
        /// </returns>
        private static string ConvertFdqnToUri(string fdqn, int port)
        {
            string uri = "HTTPS://";
            
            uri += fdqn + ":" + port.ToString() + "/Obrotro/Trust/ObrotroOnPremises/Ping";
                
            return uri;
        }

        /// <summary>
        /// Determines whether a DDC can be added to the collection.
        /// </summary>
        /// <param name="item">
        /// The Address being added.
        /// </param>
        /// <returns>
        /// The flag indicating whether the addition is permitted.
        /// </returns>
        private bool AddAddressCanExecute(object item)
        {
            // The duplicate check ignores case and surrounding spaces in the entry text, so " DDC1
            // " matches a stored "ddc1".
            if (ValidateAddress(this.CurrentRegistryBasedAddress.Address) && 
                this.RegistryBasedAddresses.Where(address => address.Address.ToUpperInvariant() == this.CurrentRegistryBasedAddress.Address.Trim().ToUpperInvariant()).Count() == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether a DDC can be editable in the collection.
        /// </summary>
        /// <param name="arg">
        /// The Address being edited.
        /// </param>
        /// <returns>
        /// The flag indicating whether the addition is permitted.
        /// </returns>
        private bool EditAddressCanExecute(object arg)
        {
            // Only one address can be edited at a time.
            return this.Editing ? false : true;
        }

        /// <summary>
        /// Determines whether a DDC can be saved in the collection.
        /// </summary>
        /// <param name="item">
        /// The Address being saved.
        /// </param>
        /// <returns>
        /// The flag indicating whether the save is permitted.
        /// </returns>
        private bool SaveAddressCanExecute(object item)
        {
            var addr = item as AddressViewModel;
            if (addr == null)
            {
                return false;
            }

            // The item being saved is excluded by reference comparison of its Address string. Any
            // other entry with the same text, ignoring case and spaces, blocks the save.
            if (ValidateAddress(addr.Address) && this.RegistryBasedAddresses.Where(address => address.Address.Trim().ToUpperInvariant() == addr.Address.Trim().ToUpperInvariant() && !ReferenceEquals(address.Address, addr.Address)).Count() == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether a DDC can be tested in the collection.
        /// </summary>
        /// <param name="item">
        /// The Address being tested.
        /// </param>
        /// <returns>
        /// The flag indicating whether the test is permitted.
        /// </returns>
        private bool TestAddressCanExecute(object item)
        {
            var addr = item as AddressViewModel;
            // Blocks starting a second test while one is still running for the same address.
            return addr != null && !addr.Testing && ValidateAddress(addr.Address);
        }

        public ObservableCollection<AddressViewModel> RegistryBasedAddresses => this.BaseDataModel.ControllerAddresses;

        public ComponentGroupViewModel Controller => this._connector;

        public AddressViewModel CurrentRegistryBasedAddress { get; private set; }

        public bool AllowAdd
        {
            get => this._allowAdd;
            set => this.OnPropertyChanged(ref this._allowAdd, value, () => this.AllowAdd);
        }

        public bool Adding
        {
            get => this._adding;
            set => this.OnPropertyChanged(ref this._adding, value, () => this.Adding);
        }

        public bool Editing
        {
            get => this._editing;
            set => this.OnPropertyChanged(ref this._editing, value, () => this.Editing);
        }

        public SimpleParameterCommand AddCommand { get; set; }

        public SimpleParameterCommand DeleteCommand { get; set; }

        public SimpleParameterCommand EditCommand { get; set; }

        public SimpleParameterCommand SaveCommand { get; set; }

        public SimpleParameterCommand TestCommand { get; set; }

        /// <summary>
        /// Enable the next button when there is a valid controller address in the registry from a previous install or 
        /// on upgrade.
        /// </summary>
        protected virtual void UpdateNextButtonState()
        {
            // Next requires at least one address and no edit in progress.
            this.NextButtonEnabled = this.RegistryBasedAddresses.Count != 0 && !this.Editing;
        }

        /// <summary>
        /// Validates whether the supplied address is usable.
        /// </summary>
        /// <param name="address">
        /// The address to validate.
        /// </param>
        /// <returns>
        /// True if the address is valid.
        /// </returns>
        public static bool ValidateAddress(string address)
        {
            if (address == null)
            {
                return false;
            }

            // An address made only of whitespace is invalid.
            address = address.Trim();

            return !string.IsNullOrEmpty(address);
        }

        public override bool GetPageState()
        {
            // The page is shown only for interactive installs.
            return InstallationEnvironment.InstallationMode == InstallMode.Interactive;
        }

        /// <summary>
        /// Called when the page becomes the current page.
        /// </summary>
        /// <param name="action">
        /// The action about to be undertaken (any modifications that have to happen *before* going to the next button).
        /// </param>
        /// <returns>
        /// A value indicating whether the operation was successful or not.
        /// </returns>
        public override Result PageActivate(WizardOperation action)
        {
            // The address list can be filled before the page is shown, for example from a previous
            // install, so the state is recomputed on every activation.
            this.UpdateNextButtonState();
            return base.PageActivate(action);
        }
    }
}

namespace Obrotro.MetaInstaller.UI.Pages.SR.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Security;
    using System.Windows.Input;
    using Obrotro.Console.Common;
    using Obrotro.MetaInstaller.SRComponents.ComponentGroups;
    using Obrotro.MetaInstaller.UI.Common.Commands;
    using Obrotro.MetaInstaller.UI.Controls;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.WizardFramework;
    using Resources;

    /// <summary>
    /// The configuration page for the Server logging DB.
    /// </summary>
    public class SRLoggingConfigPageViewModel : BasePageViewModel
    {
        private readonly ComponentGroupViewModel srServer;
        private readonly OptionViewModel srLoggingFeature;
        /// <summary>
        /// Guards only the reset-and-start of a test, not the whole run on the worker.
        /// </summary>
        private readonly Object _testLoggingDatabaselock = new object();

        /// <summary>
        /// These are static, so each call to CreateListOfOptions replaces them.
        /// </summary>
        private static OptionViewModel _srLoggingEnabledOption;
        private static OptionViewModel _srForcedLoggingEnabledOption;

        /// <summary>
        /// Initializes a new instance of the <see cref="SRLoggingConfigPageViewModel"/> class.
        /// </summary>
        /// <param name="mainWindowViewModel">The mainWindowViewModel instance.</param>
        /// <param name="dataModel">The data model instance.</param>
        public SRLoggingConfigPageViewModel(MainWindowViewModel mainWindowViewModel, SRDataModel dataModel) : base(mainWindowViewModel, dataModel)
        {
            this.PageTitle = PageStrings.SRLoggingConfigPage_PageTitle;
            this.NavigationTitle = PageStrings.SRLoggingConfigPage_NavigationTitle;

            // If a lookup below throws, the rest of the setup is skipped and the failure is only
            // logged. Enabled is still set after the block.
            try
            {
                this.CurrentSRLoggingDatabaseName = new AddressViewModel();
                this.CurrentSRInstanceName = new AddressViewModel();

                // Values are loaded before the handler is attached, so loading does not change
                // NextButtonEnabled.
                this.CurrentSRLoggingDatabaseName.Address = this.SRDataModel.SRLoggingDatabaseName;
                this.CurrentSRInstanceName.Address = this.SRDataModel.SRDatabaseInstanceName;

                // Only the logging database field has a handler. The instance field follows the
                // data model instead.
                this.CurrentSRLoggingDatabaseName.PropertyChanged += new PropertyChangedEventHandler(this.AddressViewModelPropertyChanged);
                // Keeps the instance field in step with the instance chosen on the database page,
                // because this page does not edit it.
                this.RegisterOnPropertyChangedHandler(() => this.SRDataModel.SRDatabaseInstanceName, () =>
                {
                    this.CurrentSRInstanceName.Address = this.SRDataModel.SRDatabaseInstanceName;
                });

                // A read-only view over the data model's collection, so the options added below
                // appear in it.
                this.ListOfLoggingOptions = new ReadOnlyObservableCollection<OptionViewModel>(this.SRDataModel.LoggingConfigOptions);

                // Each option is added to the data model and watched, so that Forced Logging
                // follows Enable Logging.
                foreach (var option in CreateListOfOptions(dataModel))
                {
                    this.SRDataModel.LoggingConfigOptions.Add(option);
                    option.PropertyChanged += this.OptionViewModelPropertyChanged;
                }

                // Next stays disabled until a test passes.
                this.NextButtonEnabled = false; // The page should be valid when the test button has been clicked and it was successful.

                this.TestCommand = new SimpleParameterCommand(this.TestDatabaseExecute, this.TestDatabaseCanExecute);

                // SingleOrDefault leaves srServer null when no such group exists, instead of
                // throwing.
                this.srServer = this.BaseDataModel.ComponentGroups.SingleOrDefault(x => x.ComponentGroup is SRServerComponentGroup);

                this.RegisterOnPropertyChangedHandler(
                    () => this.SRServer.IsSelected,
                    () => this.Enabled = this.GetPageState());

                ////Server logging option
                this.srLoggingFeature =
                    this.SRDataModel.ConfigOptions.SingleOrDefault(
                        x => x.Title.Equals(Resources.PageStrings.SRFeaturePage_InstallServerLogging, StringComparison.Ordinal));

                // This must be registered after srLoggingFeature is assigned. That lookup matches
                // the title case-sensitively, and a missing option leaves it null.
                this.RegisterOnPropertyChangedHandler(
                        () => this.SRLoggingFeature.IsSelected,
                        () => this.Enabled = this.GetPageState());
            }
            catch (Exception)
            {
                Log.TraceErr("SRLoggingConfigPageViewModel: SRServer component group not found.");
            }

            this.Enabled = this.GetPageState();
        }

        /// <summary>
        /// Gets the component group for the SRServer.
        /// </summary>
        public ComponentGroupViewModel SRServer
        {
            get { return this.srServer; }
        }

        /// <summary>
        /// Gets the component group for the SR Logging Feature.
        /// </summary>
        public OptionViewModel SRLoggingFeature
        {
            get { return this.srLoggingFeature; }
        }

        /// <summary>
        /// Gets the SR data model.
        /// </summary>
        public SRDataModel SRDataModel
        {
            get
            {
                return this.DataModel as SRDataModel;
            }
        }

        /// <summary>
        /// Gets or sets the current SR Instance Name.
        /// </summary>
        public AddressViewModel CurrentSRInstanceName { get; private set; }

        /// <summary>
        /// Gets or sets the current SR Logging Database Name.
        /// </summary>
        public AddressViewModel CurrentSRLoggingDatabaseName { get; private set; }

        /// <summary>
        /// Gets or sets SR Logging Database name.
        /// </summary>
        public string SRLoggingDatabaseName
        {
            get
            {
                return this.SRDataModel.SRLoggingDatabaseName;
            }
            set
            {
                this.OnPropertyChanged(
                    () => this.SRDataModel.SRLoggingDatabaseName,
                    value,
                    () => this.SRLoggingDatabaseName);
            }
        }

        /// <summary>
        /// Gets or sets the Database failover partner name.
        /// </summary>
        public string SRLoggingDatabaseFailoverPartner
        {
            get
            {
                return this.SRDataModel.SRLoggingDatabaseFailoverPartner;
            }
            set
            {
                this.OnPropertyChanged(
                    () => this.SRDataModel.SRLoggingDatabaseFailoverPartner,
                    value,
                    () => this.SRLoggingDatabaseFailoverPartner);
            }
        }

        /// <summary>
        /// Gets or sets the list of checkboxes on the page.
        /// </summary>
        public ReadOnlyObservableCollection<OptionViewModel> ListOfLoggingOptions { get; private set; }

        /// <summary>
        /// Gets or sets the command used when the user wants to test the database instance or database name they have entered.
        /// </summary>
        public SimpleParameterCommand TestCommand { get; set; }

        /// <summary>
        /// Next needs a passed test and a non-blank logging database name. The instance field is
        /// not checked here. A null TestSuccess means the field is untested or its test is running.
        /// </summary>
        private void AddressViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var address = sender as AddressViewModel;
            if (address == null)
            {
                return;
            }

            if (string.Equals(e.PropertyName, ReflectionUtilities.GetPropertyName(() => address.Address)))
            {
                this.SRLoggingDatabaseName = this.CurrentSRLoggingDatabaseName.Address;
            }

            if (this.CurrentSRLoggingDatabaseName.TestSuccess == null)
            {
                this.NextButtonEnabled = false;
            }
            else
            {
                this.NextButtonEnabled = this.CurrentSRLoggingDatabaseName.TestSuccess.Value
                                         && ValidateNotEmpty(this.CurrentSRLoggingDatabaseName.Address);
            }
        }

        /// <summary>
        /// Forced Logging depends on Enable Logging. Clearing Enable Logging clears and disables
        /// Forced Logging. Selecting it again only re-enables Forced Logging and leaves it
        /// unselected.
        /// </summary>
        private void OptionViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var option = sender as OptionViewModel;
            if (option == null)
            {
                return;
            }

            // Only IsSelected changes matter; other property changes, such as Enabled set below,
            // return here.
            if (!string.Equals(e.PropertyName, ReflectionUtilities.GetPropertyName(() => option.IsSelected)))
            {
                return;
            }

            // Both options are found by title. SingleOrDefault throws if two options share a
            // title, and the rule is skipped if either option is missing.
            var loggingOption = this.SRDataModel.LoggingConfigOptions.SingleOrDefault(x => string.Equals(x.Title, PageStrings.SRLoggingConfigPage_Checkbox_EnableLogging, StringComparison.Ordinal));
            var forceLoggingOption = this.SRDataModel.LoggingConfigOptions.SingleOrDefault(x => string.Equals(x.Title, PageStrings.SRLoggingConfigPage_Checkbox_EnableForcedLogging, StringComparison.Ordinal));

            if (loggingOption != null && forceLoggingOption != null)
            {
                if (!loggingOption.IsSelected)
                {
                    forceLoggingOption.IsSelected = false;
                    forceLoggingOption.Enabled = false;
                }
                else
                {
                    forceLoggingOption.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Default states come from the user preferences. Each option binds to its own flag on the
        /// data model.
        /// </summary>
        private static IEnumerable<OptionViewModel> CreateListOfOptions(SRDataModel dataModel)
        {
            var OptionsList = new List<OptionViewModel>();

            var enableSRLoggingDefaultState = InstallationEnvironment.UserPrefs.EnableSRLogging;
            var enableForcedSRLoggingDefaultState = InstallationEnvironment.UserPrefs.EnableForcedSRLogging;

            _srLoggingEnabledOption = new OptionViewModel(
                () => dataModel.EnableSRLogging,
                PageStrings.SRLoggingConfigPage_Checkbox_EnableLogging,
                PageStrings.SRLoggingConfigPage_Checkbox_EnableLogging_Description,
                dataModel,
                enableSRLoggingDefaultState);
            OptionsList.Add(_srLoggingEnabledOption);

            _srForcedLoggingEnabledOption = new OptionViewModel(
                () => dataModel.EnableForcedSRLogging,
                PageStrings.SRLoggingConfigPage_Checkbox_EnableForcedLogging,
                PageStrings.SRLoggingConfigPage_Checkbox_EnableForcedLogging_Description,
                dataModel,
                enableForcedSRLoggingDefaultState);
            OptionsList.Add(_srForcedLoggingEnabledOption);

            return OptionsList;
        }

        /// <summary>
        /// Testing is allowed only when neither field is mid-test and both hold non-blank text.
        /// </summary>
        private bool TestDatabaseCanExecute(object item)
        {
            var instance = this.CurrentSRInstanceName;
            var currentDatabase = this.CurrentSRLoggingDatabaseName;

            return instance != null && currentDatabase != null
                      && instance.Testing == false && currentDatabase.Testing == false
                      && ValidateNotEmpty(instance.Address)
                      && ValidateNotEmpty(currentDatabase.Address);
        }

        private void TestDatabaseExecute(object item)
        {
            // The parameter must be an AddressViewModel, otherwise the cast throws
            // InvalidCastException.
            var addressViewModel = (AddressViewModel)item;

            // Test the connection on a background thread. We don't do this on the main thread as it will hang the UI thread.
            this.TestDatabase(addressViewModel, this.TestDatabaseExecuteComplete);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "If PowerShell has an uncatchable exception then this won't work at all.")]
        private void TestDatabase(AddressViewModel addressViewModel, RunWorkerCompletedEventHandler completedHandler)
        {
            lock (this._testLoggingDatabaselock)
            {
                // Clearing the earlier results first also keeps Next disabled until the new result
                // arrives.
                this.CurrentSRInstanceName.TestSuccess = null;
                this.CurrentSRInstanceName.TestOnAddSuccess = null;
                this.CurrentSRInstanceName.Testing = true;

                this.CurrentSRLoggingDatabaseName.TestSuccess = null;
                this.CurrentSRLoggingDatabaseName.TestOnAddSuccess = null;
                this.CurrentSRLoggingDatabaseName.Testing = true;

                var instance = this.CurrentSRInstanceName.Address;
                var currentSRLoggingDatabase = this.CurrentSRLoggingDatabaseName.Address;

                // The auth mode and credentials come from the shared data model, as set on the
                // database page. This page has no credential fields.
                if (this.SRDataModel.EnableSQLServerAuthentication)
                {
                    // If either address is null, no worker starts and both fields keep Testing set
                    // to true.
                    if (instance != null && currentSRLoggingDatabase != null)
                    {
                        // Now do the test with a background thread.
                        using (var backGroundThread = new BackgroundWorker())
                        {
                            backGroundThread.DoWork += this.TestDatabaseWithSQLAuth;
                            backGroundThread.RunWorkerCompleted += completedHandler;
                            backGroundThread.RunWorkerAsync(addressViewModel);
                        }
                    }
                }
                else
                {
                    if (instance != null && currentSRLoggingDatabase != null)
                    {
                        // Now do the test with a background thread.
                        using (var backGroundThread = new BackgroundWorker())
                        {
                            backGroundThread.DoWork += this.TestDatabase;
                            backGroundThread.RunWorkerCompleted += completedHandler;
                            backGroundThread.RunWorkerAsync(addressViewModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method is running on a background thread
        /// </summary>
        /// <param name="sender">BackgroundWorker object</param>
        /// <param name="e">BackgroundWorker Threads Completed event.</param>
        private void TestDatabaseWithSQLAuth(object sender, DoWorkEventArgs e)
        {
            // The steps run in this order: credentials, then permissions, then the database. Each
            // step runs only if the previous one passed.
            var instanceNameViewModel = this.CurrentSRInstanceName;
            var loggingDatabaseNameViewModel = this.CurrentSRLoggingDatabaseName;

            string error;
            // The credential check's second output is not shown on this page.
            string unusedDetail;

            instanceNameViewModel.TestSuccess = DatabaseUtilities.TestInstanceAndCredential(instanceNameViewModel.Address, this.SRDataModel.SRSQLUserName, this.SRDataModel.SQLSecurePassword, out error, out unusedDetail);
            instanceNameViewModel.ErrorMessage = error;

            if (instanceNameViewModel.TestSuccess == true)
            {
                // This overwrites error, so a permission failure replaces any text from the
                // credential step.
                instanceNameViewModel.TestSuccess = DatabaseUtilities.TestUserPermission(instanceNameViewModel.Address, ref error, this.SRDataModel.SRSQLUserName, this.SRDataModel.SQLSecurePassword);
                instanceNameViewModel.ErrorMessage = error;
            }

            if (instanceNameViewModel.TestSuccess == true)
            {
                // Now the database can be tested whether or not it exists.
                string partner;
                string errorCatchingDatabase;

                loggingDatabaseNameViewModel.TestSuccess = DatabaseUtilities.TestInstanceAndDatabase(
                    instanceNameViewModel.Address,
                    loggingDatabaseNameViewModel.Address,
                    out partner,
                    out errorCatchingDatabase,
                    this.SRDataModel.SRSQLUserName, this.SRDataModel.SQLSecurePassword);

                loggingDatabaseNameViewModel.ErrorMessage = errorCatchingDatabase;

                if (loggingDatabaseNameViewModel.TestSuccess == true && !string.IsNullOrEmpty(partner))
                {
                    // As this task is on a background thread this data item should not be accessed elsewhere
                    this.SRLoggingDatabaseFailoverPartner = partner;
                }
            }
            else
            {
                // The database is marked failed so that it is not left null when the instance
                // check fails.
                loggingDatabaseNameViewModel.TestSuccess = false;
            }
        }

        /// <summary>
        /// This method is running on a background thread
        /// </summary>
        /// <param name="sender">BackgroundWorker object</param>
        /// <param name="e">BackgroundWorker Threads Completed event.</param>
        private void TestDatabase(object sender, DoWorkEventArgs e)
        {
            // Windows-authentication variant: null credentials are passed to the permission and
            // database checks.
            var instanceNameViewModel = this.CurrentSRInstanceName;
            var loggingDatabaseNameViewModel = this.CurrentSRLoggingDatabaseName;

            string error;

            instanceNameViewModel.TestSuccess = DatabaseUtilities.TestInstance(instanceNameViewModel.Address, out error);
            instanceNameViewModel.ErrorMessage = error;

            if (instanceNameViewModel.TestSuccess == true)
            {
                instanceNameViewModel.TestSuccess = DatabaseUtilities.TestUserPermission(instanceNameViewModel.Address, ref error, null, null);
                instanceNameViewModel.ErrorMessage = error;
            }

            if (instanceNameViewModel.TestSuccess == true)
            {
                // Now the database can be tested whether or not it exists.
                string partner;
                string errorCatchingDatabase;

                loggingDatabaseNameViewModel.TestSuccess = DatabaseUtilities.TestInstanceAndDatabase(instanceNameViewModel.Address, loggingDatabaseNameViewModel.Address, out partner, out errorCatchingDatabase, null, null);
                loggingDatabaseNameViewModel.ErrorMessage = errorCatchingDatabase;

                if (loggingDatabaseNameViewModel.TestSuccess == true && !string.IsNullOrEmpty(partner))
                {
                    // As this task is on a background thread this data item should not be accessed elsewhere
                    this.SRLoggingDatabaseFailoverPartner = partner;
                }
            }
            else
            {
                // The database is marked failed so that it is not left null when the instance
                // check fails.
                loggingDatabaseNameViewModel.TestSuccess = false;
            }
        }

        /// <summary>
        /// Runs after the worker finishes. It clears Testing and requests a fresh evaluation of
        /// command states, so the Test button can become available again.
        /// </summary>
        private void TestDatabaseExecuteComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            this.CurrentSRInstanceName.Testing = false;
            this.CurrentSRLoggingDatabaseName.Testing = false;
            SimpleParameterCommand.InvalidateRequerySuggested();
        }

        /// <summary>
        ///   Checks that the address is not empty.
        /// </summary>
        /// <param name="address">
        /// The name of a database to validate.
        /// </param>
        /// <returns>
        /// True if valid, else False.
        /// </returns>
        public static bool ValidateNotEmpty(string address)
        {
            // Null or whitespace-only text counts as empty. For example, "  " gives false and "x"
            // gives true.
            if (address == null)
            {
                return false;
            }

            address = address.Trim();

            return !string.IsNullOrEmpty(address);
        }

        /// <summary>
        /// Gets value that indicates whether the page is enabled or not.
        /// Overrides from base class.
        /// </summary>
        /// <returns>true if the page should be enabled, false if the page should be disabled.</returns>
        public override bool GetPageState()
        {
            // The page applies only in Install mode. When both the server group and the logging
            // option were found, both must also be selected. Otherwise the install mode decides
            // alone.
            if (this.srServer != null && this.srLoggingFeature != null)
            {
                return InstallationEnvironment.InstallationMode == InstallMode.Install && this.srServer.IsSelected && this.srLoggingFeature.IsSelected;
            }

            return InstallationEnvironment.InstallationMode == InstallMode.Install;
        }

        /// <summary>
        /// Fired when the page is loaded.
        /// </summary>
        /// <param name="action">The direction the user is navigating.</param>
        /// <returns>The results of how the data is validated.</returns>
        public override Result PageActivate(WizardOperation action)
        {
            return base.PageActivate(action);
        }
    }
}

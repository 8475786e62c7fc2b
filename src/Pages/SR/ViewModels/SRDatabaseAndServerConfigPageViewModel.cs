/*
 * Backs a wizard page that collects the SQL Server instance, database name and optional SQL login
 * used by the SR server, tests them, and gates the Next button on the test results. Four
 * AddressViewModel boxes are seeded from SRDataModel, and their PropertyChanged events copy edits
 * back into the model and recompute NextButtonEnabled from each box's TestSuccess. TestCommand
 * starts a BackgroundWorker that runs either a Windows-auth or a SQL-auth check chain, writes
 * TestSuccess and ErrorMessage onto the boxes, and clears their Testing flags on completion.
 * Static handlers filter database-name typing and pasting, and receive the password from the view
 * into static fields shared by every instance. Whether the page is enabled depends on
 * fresh-install mode and on the SR server group and feature selections.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.Console.Common;
using Obrotro.MetaInstaller;
using Obrotro.MetaInstaller.SRComponents.ComponentGroups;
using Obrotro.MetaInstaller.UI.Common;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Controls;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.WizardFramework;
using Microsoft.Practices.Unity;

namespace Obrotro.MetaInstaller.UI.Pages.SR.ViewModels
{
    public class SRDatabaseAndServerConfigPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Held while TestDatabase resets the boxes and starts a worker, so two starts cannot
        /// interleave their resets; the check chain itself runs on the worker outside this lock.
        /// </summary>
        private readonly object _testDatabaselock = new object();

        /// <summary>
        /// The single component group whose ComponentGroup is an SRServerComponentGroup; stays null
        /// if the constructor's lookup throws.
        /// </summary>
        private readonly ComponentGroupViewModel srServer;
        /// <summary>
        /// Found by case-insensitive title match against the feature page string; null when no
        /// option has that title.
        /// </summary>
        private readonly OptionViewModel srServerFeature;
        private readonly OptionViewModel srDatabaseFeature;

        /// <summary>
        /// Seeds the address boxes from the model, wires change handlers, and resolves the server
        /// group and features that drive Enabled.
        /// </summary>
        public SRDatabaseAndServerConfigPageViewModel(MainWindowViewModel mainWindowViewModel, SRDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.SRDbAndServerConfigPage_PageTitle;
            NavigationTitle = PageStrings.SRDbAndServerConfigPage_NavigationTitle;
            // Single throws when there is no SR server group or more than one, and SingleOrDefault
            // throws on duplicate titles; the catch only logs, leaving later fields null, which
            // GetPageState tolerates.
            try
            {
                this.CurrentSRInstanceName = new AddressViewModel();
                this.CurrentSRDatabaseName = new AddressViewModel();
                this.CurrentSRSQLUserName = new AddressViewModel();
                CurrentSRSQLPassword = new AddressViewModel();
                // Values are seeded before the handlers are attached below, so this initial load
                // does not run AddressViewModelPropertyChanged.
                this.CurrentSRInstanceName.Address = SRDataModel.SRDatabaseInstanceName;
                this.CurrentSRDatabaseName.Address = SRDataModel.SRDatabaseName;
                this.CurrentSRSQLUserName.Address = SRDataModel.SRSQLUserName;
                CurrentSRSQLPassword.Address = SRDataModel.SRSQLPassword;
                this.CurrentSRInstanceName.PropertyChanged += AddressViewModelPropertyChanged;
                this.CurrentSRDatabaseName.PropertyChanged += AddressViewModelPropertyChanged;
                this.CurrentSRSQLUserName.PropertyChanged += AddressViewModelPropertyChanged;
                CurrentSRSQLPassword.PropertyChanged += AddressViewModelPropertyChanged;
                this.EnableSQLServerAuthentication = SRDataModel.EnableSQLServerAuthentication;
                this.ShowPassword = false;
                RegisterOnPropertyChangedHandler(() => this.EnableSQLServerAuthentication, () => this.EnableSQLServerAuthenticationChanged());
                // Next stays disabled until a test run marks the required boxes successful.
                this.NextButtonEnabled = false;
                this.TestCommand = new SimpleParameterCommand(this.TestDatabaseExecute, this.TestDatabaseCanExecute);

                srServer = BaseDataModel.ComponentGroups.Single(x => x.ComponentGroup is SRServerComponentGroup);
                // Any change to the group's selection re-derives Enabled through the same rule
                // used at the end of construction.
                RegisterOnPropertyChangedHandler(() => SRServer.IsSelected, () => { Enabled = GetPageState(); });

                srServerFeature = SRDataModel.ConfigOptions.SingleOrDefault(x => x.Title.Equals(PageStrings.SRFeaturePage_InstallServerServer, StringComparison.OrdinalIgnoreCase));
                srDatabaseFeature = SRDataModel.ConfigOptions.SingleOrDefault(x => x.Title.Equals(PageStrings.SRFeaturePage_InstallServerDatabase, StringComparison.OrdinalIgnoreCase));
                RegisterOnPropertyChangedHandler(() => SRServerFeature.IsSelected, () => { Enabled = GetPageState(); });
                RegisterOnPropertyChangedHandler(() => SRDatabaseFeature.IsSelected, () => { Enabled = GetPageState(); });
            }
            catch (Exception)
            {
                Obrotro.MetaInstaller.Log.TraceErr("SRDatabaseAndServerConfigPageViewModel: SRServer component group not found.");
            }

            // Computed outside the try so Enabled is set even when the group or feature lookup
            // failed.
            Enabled = GetPageState();
        }

        public ComponentGroupViewModel SRServer
        {
            get => srServer;
        }

        public OptionViewModel SRServerFeature
        {
            get => srServerFeature;
        }

        public OptionViewModel SRDatabaseFeature
        {
            get => srDatabaseFeature;
        }

        /// <summary>
        /// Plain password last handed over by SQLPasswordChanged; static, so it is shared by all
        /// instances and survives page recreation.
        /// </summary>
        private static string SQLPassword;

        /// <summary>
        /// Secure copy of the same password, later pushed into the model and used by the SQL-auth
        /// tests.
        /// </summary>
        private static SecureString _SQLSecurePassword;

        public AddressViewModel CurrentSRInstanceName { get; private set; }

        public AddressViewModel CurrentSRDatabaseName { get; private set; }

        public AddressViewModel CurrentSRSQLUserName { get; private set; }

        /// <summary>
        /// Static so the static SQLPasswordChanged can reach it; each constructor replaces it with
        /// a fresh box.
        /// </summary>
        public static AddressViewModel CurrentSRSQLPassword { get; private set; }

        /// <summary>
        /// Null if the base DataModel is not an SRDataModel, which the properties below would then
        /// fail on.
        /// </summary>
        public SRDataModel SRDataModel
        {
            get { return DataModel as SRDataModel; }
        }

        /// <summary>
        /// Reads from the model and writes through the base OnPropertyChanged overload that targets
        /// the model property.
        /// </summary>
        public string SRDatabaseInstanceName
        {
            get { return SRDataModel.SRDatabaseInstanceName; }
            set { OnPropertyChanged(() => SRDataModel.SRDatabaseInstanceName, value, () => SRDatabaseInstanceName); }
        }

        public string SRDatabaseName
        {
            get { return SRDataModel.SRDatabaseName; }
            set { OnPropertyChanged(() => SRDataModel.SRDatabaseName, value, () => SRDatabaseName); }
        }

        /// <summary>
        /// Filled only by a successful database test that reports a non-empty failover partner.
        /// </summary>
        public string SRDatabaseFailoverPartner
        {
            get { return SRDataModel.SRDatabaseFailoverPartner; }
            set { OnPropertyChanged(() => SRDataModel.SRDatabaseFailoverPartner, value, () => SRDatabaseFailoverPartner); }
        }

        public string SRSQLUserName
        {
            get { return SRDataModel.SRSQLUserName; }
            set { OnPropertyChanged(() => SRDataModel.SRSQLUserName, value, () => SRSQLUserName); }
        }

        public string SRSQLPassword
        {
            get { return SRDataModel.SRSQLPassword; }
            set { OnPropertyChanged(() => SRDataModel.SRSQLPassword, value, () => SRSQLPassword); }
        }

        /// <summary>
        /// Assigned straight into the model, not through OnPropertyChanged like the string
        /// properties.
        /// </summary>
        public SecureString SQLSecurePassword
        {
            get { return SRDataModel.SQLSecurePassword; }
            set { SRDataModel.SQLSecurePassword = value;}
        }

        public bool EnableSQLServerAuthentication
        {
            get { return SRDataModel.EnableSQLServerAuthentication; }
            set { OnPropertyChanged(() => SRDataModel.EnableSQLServerAuthentication, value, () => EnableSQLServerAuthentication); }
        }

        /// <summary>
        /// View-only toggle state; it is not stored in the data model.
        /// </summary>
        private bool _showPassword;

        public bool ShowPassword
        {
            get
            {
                return _showPassword;
            }
            set
            {
               OnPropertyChanged(ref _showPassword, value, () => ShowPassword);
            }
        }
        
        public SimpleParameterCommand TestCommand { get; set; }

        #region address
        
        /// <summary>
        /// Shared by all four address boxes; it runs on every property change of any box, including
        /// TestSuccess and Testing, which is how finished tests re-enable Next.
        /// </summary>
        private void AddressViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AddressViewModel address = sender as AddressViewModel;

            if (address == null)
            {
                return;
            }

            // Only an Address change copies text to the model, and both names are copied whichever
            // box raised it.
            if (string.Equals(e.PropertyName, ReflectionUtilities.GetPropertyName(() => address.Address)))
            {
                SRDatabaseInstanceName = CurrentSRInstanceName.Address;
                SRDatabaseName = CurrentSRDatabaseName.Address;
            }
            
            // The credentials are copied on any change while SQL auth is on, with the password
            // taken from the static fields rather than the password box's Address.
            if (this.EnableSQLServerAuthentication)
            {
                SRSQLUserName = CurrentSRSQLUserName.Address;
                SRSQLPassword = SQLPassword;
                SQLSecurePassword = _SQLSecurePassword;

                // All four boxes must have tested true; for example, instance, database and user
                // true but password still null leaves Next disabled.
                if (
                    CurrentSRInstanceName.TestSuccess != null &&
                    CurrentSRDatabaseName.TestSuccess != null &&
                    CurrentSRSQLUserName.TestSuccess != null &&
                    CurrentSRSQLPassword.TestSuccess != null &&
                    CurrentSRInstanceName.TestSuccess.Value &&
                    CurrentSRDatabaseName.TestSuccess.Value &&
                    CurrentSRSQLUserName.TestSuccess.Value &&
                    CurrentSRSQLPassword.TestSuccess.Value)
                {
                    this.NextButtonEnabled = true;
                }
                else
                {
                    this.NextButtonEnabled = false;
                }
            }
            else
            {
                // Windows auth needs only the instance and database boxes to have tested true.
                if (
                    CurrentSRInstanceName.TestSuccess != null &&
                    CurrentSRDatabaseName.TestSuccess != null &&
                    CurrentSRInstanceName.TestSuccess.Value &&
                    CurrentSRDatabaseName.TestSuccess.Value)
                {
                    this.NextButtonEnabled = true;
                }
                else
                {
                    this.NextButtonEnabled = false;
                }
            }
        }

        /// <summary>
        /// Applies the same Next rule when the auth mode flips; for example, after a Windows-auth
        /// pass, turning SQL auth on disables Next because the user and password boxes have not
        /// been tested.
        /// </summary>
        public void EnableSQLServerAuthenticationChanged()
        {
            if (this.EnableSQLServerAuthentication)
            {
                if (
                    CurrentSRInstanceName.TestSuccess != null &&
                    CurrentSRDatabaseName.TestSuccess != null &&
                    CurrentSRSQLUserName.TestSuccess != null &&
                    CurrentSRSQLPassword.TestSuccess != null &&
                    CurrentSRInstanceName.TestSuccess.Value &&
                    CurrentSRDatabaseName.TestSuccess.Value &&
                    CurrentSRSQLUserName.TestSuccess.Value &&
                    CurrentSRSQLPassword.TestSuccess.Value)
                {
                    this.NextButtonEnabled = true;
                }
                else
                {
                    this.NextButtonEnabled = false;
                }
            }
            else
            {
                if (
                    CurrentSRInstanceName.TestSuccess != null &&
                    CurrentSRDatabaseName.TestSuccess != null &&
                    CurrentSRInstanceName.TestSuccess.Value &&
                    CurrentSRDatabaseName.TestSuccess.Value)
                {
                    this.NextButtonEnabled = true;
                }
                else
                {
                    this.NextButtonEnabled = false;
                }
            }
        }

        /// <summary>
        /// Allows a test only when no required box is mid-test and each required Address is
        /// non-blank after trimming, so whitespace-only input keeps the command disabled.
        /// </summary>
        private bool TestDatabaseCanExecute(object item)
        {
            AddressViewModel instanceNameViewModel = CurrentSRInstanceName;
            AddressViewModel databaseNameViewModel = CurrentSRDatabaseName;
            if (this.EnableSQLServerAuthentication)
            {
                AddressViewModel SQLUserNameViewModel = CurrentSRSQLUserName;
                AddressViewModel SQLPasswordViewModel = CurrentSRSQLPassword;
                return instanceNameViewModel != null &&
                       databaseNameViewModel != null &&
                       SQLUserNameViewModel != null &&
                       SQLPasswordViewModel != null &&
                       !instanceNameViewModel.Testing &&
                       !databaseNameViewModel.Testing &&
                       !SQLUserNameViewModel.Testing &&
                       !SQLPasswordViewModel.Testing &&
                       ValidateNotEmpty(instanceNameViewModel.Address) &&
                        ValidateNotEmpty(databaseNameViewModel.Address) &&
                       ValidateNotEmpty(SQLUserNameViewModel.Address) &&
                       ValidateNotEmpty(SQLPasswordViewModel.Address);
            }
            else
            {
                return instanceNameViewModel != null &&
                       databaseNameViewModel != null &&
                       !instanceNameViewModel.Testing &&
                       !databaseNameViewModel.Testing &&
                       ValidateNotEmpty(instanceNameViewModel.Address) &&
                       ValidateNotEmpty(databaseNameViewModel.Address);
            }
        }

        /// <summary>
        /// The command parameter is cast directly, so a non-AddressViewModel parameter throws; it
        /// travels as the worker argument, while the DoWork handlers read the boxes from properties
        /// instead.
        /// </summary>
        private void TestDatabaseExecute(object item)
        {
            AddressViewModel addressViewModel = (AddressViewModel)item;
            TestDatabase(addressViewModel, TestDatabaseExecuteComplete);
        }

        /// <summary>
        /// Clears previous results to null and marks the boxes Testing, which disables Next through
        /// the change handler and disables the command until completion.
        /// </summary>
        private void TestDatabase(AddressViewModel addressViewModel, RunWorkerCompletedEventHandler completedHandler)
        {
            lock (_testDatabaselock)
            {
                CurrentSRInstanceName.TestSuccess = null;
                CurrentSRInstanceName.TestOnAddSuccess = null;
                CurrentSRInstanceName.Testing = true;
                CurrentSRDatabaseName.TestSuccess = null;
                CurrentSRDatabaseName.TestOnAddSuccess = null;
                CurrentSRDatabaseName.Testing = true;

                string instanceName = CurrentSRInstanceName.Address;
                string databaseName = CurrentSRDatabaseName.Address;
                // The auth mode is read once here; it selects which DoWork handler runs.
                if (this.EnableSQLServerAuthentication)
                {
                    CurrentSRSQLUserName.TestSuccess = null;
                    CurrentSRSQLUserName.TestOnAddSuccess = null;
                    CurrentSRSQLUserName.Testing = true;
                    CurrentSRSQLPassword.TestSuccess = null;
                    CurrentSRSQLPassword.TestOnAddSuccess = null;
                    CurrentSRSQLPassword.Testing = true;

                    string userName = CurrentSRSQLUserName.Address;
                    string password = CurrentSRSQLPassword.Address;
                    if (instanceName != null && databaseName != null && userName != null && password != null)
                    {
                        // The worker is started inside using and the method returns immediately;
                        // results arrive through the box properties and completedHandler.
                        using (var worker = new BackgroundWorker())
                        {
                            worker.DoWork += TestDatabaseWithSQLAuth;
                            worker.RunWorkerCompleted += completedHandler;
                            worker.RunWorkerAsync(addressViewModel);
                        }
                        return;
                    }
                }
                else
                {
                    if (instanceName != null && databaseName != null)
                    {
                        using (var worker = new BackgroundWorker())
                        {
                            worker.DoWork += TestDatabase;
                            worker.RunWorkerCompleted += completedHandler;
                            worker.RunWorkerAsync(addressViewModel);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread: credential check, then permission check, then database check,
        /// each gated on the previous result being true.
        /// </summary>
        private void TestDatabaseWithSQLAuth(object sender, DoWorkEventArgs e)
        {
            AddressViewModel instanceNameViewModel = CurrentSRInstanceName;
            AddressViewModel databaseNameViewModel = CurrentSRDatabaseName;
            AddressViewModel SQLUserNameViewModel = CurrentSRSQLUserName;
            AddressViewModel SQLPasswordViewModel = CurrentSRSQLPassword;

            string message;
            string failoverErrMsg;
            // The credential test's second message goes to the password box, so login problems are
            // shown there and instance problems on the instance box.
            instanceNameViewModel.TestSuccess = DatabaseUtilities.TestInstanceAndCredential(instanceNameViewModel.Address, SQLUserNameViewModel.Address, SQLSecurePassword, out message, out failoverErrMsg);
            instanceNameViewModel.ErrorMessage = message;
            SQLPasswordViewModel.ErrorMessage = failoverErrMsg;

            if (instanceNameViewModel.TestSuccess == true)
            {
                // message is passed by ref, so the permission test can replace or keep the text
                // from the credential step.
                instanceNameViewModel.TestSuccess = DatabaseUtilities.TestUserPermission(instanceNameViewModel.Address, ref message, SQLUserNameViewModel.Address, SQLSecurePassword);
                instanceNameViewModel.ErrorMessage = message;
            }

            // Reaching here means the login worked, so user and password are marked good before
            // the database is tested.
            if (instanceNameViewModel.TestSuccess == true)
            {
                SQLUserNameViewModel.TestSuccess = true;
                SQLPasswordViewModel.TestSuccess = true;

                string failoverPartner;
                databaseNameViewModel.TestSuccess = DatabaseUtilities.TestInstanceAndDatabase(instanceNameViewModel.Address, databaseNameViewModel.Address, out failoverPartner, out failoverErrMsg, SQLUserNameViewModel.Address, SQLSecurePassword);
                databaseNameViewModel.ErrorMessage = failoverErrMsg;
                // The failover partner is stored only when the database test passed and reported a
                // non-empty partner.
                if (databaseNameViewModel.TestSuccess == true && !String.IsNullOrEmpty(failoverPartner))
                {
                    SRDatabaseFailoverPartner = failoverPartner;
                }
            }
            else if (!String.IsNullOrEmpty(failoverErrMsg))
            {
                instanceNameViewModel.TestSuccess = true;
                SQLUserNameViewModel.TestSuccess = false;
                SQLPasswordViewModel.TestSuccess = false;
            }
        }

        /// <summary>
        /// Windows-auth chain run on the worker thread: instance reachability, then permission,
        /// then database, with null credentials passed to the utilities.
        /// </summary>
        private void TestDatabase(object sender, DoWorkEventArgs e)
        {
            AddressViewModel instanceNameViewModel = CurrentSRInstanceName;
            AddressViewModel databaseNameViewModel = CurrentSRDatabaseName;

            string message;
            instanceNameViewModel.TestSuccess = DatabaseUtilities.TestInstance(instanceNameViewModel.Address, out message);
            instanceNameViewModel.ErrorMessage = message;

            if (instanceNameViewModel.TestSuccess == true)
            {
                instanceNameViewModel.TestSuccess = DatabaseUtilities.TestUserPermission(instanceNameViewModel.Address, ref message, null, null);
                instanceNameViewModel.ErrorMessage = message;
            }

            if (instanceNameViewModel.TestSuccess == true)
            {
                string failoverPartner;
                string failoverErrMsg;
                databaseNameViewModel.TestSuccess = DatabaseUtilities.TestInstanceAndDatabase(instanceNameViewModel.Address, databaseNameViewModel.Address, out failoverPartner, out failoverErrMsg, null, null);
                databaseNameViewModel.ErrorMessage = failoverErrMsg;
                if (databaseNameViewModel.TestSuccess == true && !String.IsNullOrEmpty(failoverPartner))
                {
                    SRDatabaseFailoverPartner = failoverPartner;
                }
            }
            else
            {
                // The database box is marked failed whenever the instance step fails, so both
                // boxes end with a result instead of null.
                databaseNameViewModel.TestSuccess = false;
            }
        }
        
        /// <summary>
        /// Clears Testing on all four boxes regardless of auth mode, re-enabling the command;
        /// results were already set by DoWork.
        /// </summary>
        private void TestDatabaseExecuteComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            CurrentSRInstanceName.Testing = false;
            CurrentSRDatabaseName.Testing = false;
            CurrentSRSQLUserName.Testing = false;
            CurrentSRSQLPassword.Testing = false;
        }

        /// <summary>
        /// Null or whitespace-only input fails; for example, "  " trims to "" and returns false,
        /// while " a " returns true.
        /// </summary>
        public static bool ValidateNotEmpty(string address)
        {
            if (address == null)
            {
                return false;
            }

            address = address.Trim();
            return !string.IsNullOrEmpty(address);
        }

        /// <summary>
        /// After trimming, the name must be 1 to 123 ASCII letters, digits or underscores; for
        /// example, " sr_db " passes but "sr-db" and "my db" fail.
        /// </summary>
        public static bool ValidateDatabaseName(string address)
        {
            bool isValid = false;
            if (ValidateNotEmpty(address))
            {
                string trimedAddress = address.Trim();
                // Ascii character [A-Za-z0-9_]
                Regex myReg = new Regex(@"^[A-Za-z0-9_]{1,123}$");

                if (myReg.IsMatch(trimedAddress))
                {
                    isValid = true;
                }
            }

            return isValid;
        }

        /// <summary>
        /// e.Text is only the newly typed fragment, so each keystroke's text is checked alone; a
        /// rejected fragment such as "-" is swallowed and an error dialog is shown.
        /// </summary>
        public static void DatabaseNameTextBoxTextValidate(object sender, TextCompositionEventArgs e)
        {
            if (!ValidateDatabaseName(e.Text))
            {
                e.Handled = true;
                PrintErrorMsgForDatabaseNameInvalid();
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Return is swallowed silently and Space is swallowed with the error dialog; every other
        /// key passes through.
        /// </summary>
        public static void DatabaseNameTextBoxKeyValidate(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                PrintErrorMsgForDatabaseNameInvalid();
                return;
            }
            e.Handled = false;
        }

        /// <summary>
        /// The pasted string is validated as a whole and the paste is cancelled if invalid, without
        /// the error dialog used for typing; non-string data is not checked.
        /// </summary>
        public static void DatabaseNameTextBoxPasteValidate(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                if (!ValidateDatabaseName(e.DataObject.GetData(typeof(string)) as string))
                {
                    e.CancelCommand();
                }
            }
        }

        /// <summary>
        /// Resolves the dialog host and message dialog from the Unity container on each call.
        /// </summary>
        private static void PrintErrorMsgForDatabaseNameInvalid()
        {
            IDialogHost dialogHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
            var msgDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();
            msgDialog.ShowError(dialogHost, PageStrings.SRDbAndServerConfigPage_Error_DatabaseName_Invalid);
        }

        /// <summary>
        /// Called with each password edit; storing the static copies first matters because
        /// assigning Address raises the change handler, which reads SQLPassword and
        /// _SQLSecurePassword into the model.
        /// </summary>
        public static void SQLPasswordChanged(string password, SecureString securePassword)
        {
            SQLPassword = password;
            _SQLSecurePassword = securePassword;
            // Skipping an unchanged value avoids raising the handler and recomputing Next for no
            // change.
            if (CurrentSRSQLPassword.Address != password)
            {
                CurrentSRSQLPassword.Address = password;
            }
        }
        #endregion

        /// <summary>
        /// With the server group and at least one feature found, the page is enabled only in a
        /// fresh install with the group selected and a found feature selected; for example, group
        /// selected, server feature missing and database feature unselected gives false. Otherwise
        /// fresh-install mode alone decides.
        /// </summary>
        public override bool GetPageState()
        {
            if (srServer != null && (SRServerFeature != null || SRDatabaseFeature != null))
            {
                return InstallationEnvironment.InstallationMode == InstallMode.Fresh && srServer.IsSelected && ((SRServerFeature != null && SRServerFeature.IsSelected) || (SRDatabaseFeature != null && SRDatabaseFeature.IsSelected));
            }

            return InstallationEnvironment.InstallationMode == InstallMode.Fresh;
        }
    }
}

/*
 * Runs the pre-upgrade site environment tests on a background worker and turns their outcome into
 * wizard button state, dialogs and recorded results. The page first decides in GetPageState
 * whether it applies at all. On Next, PageActivate runs the configuration, memory and database
 * checks. A run command starts the worker, which calls RunEnvironmentTests. That method feeds
 * counters through the UpdateProgress callback and leaves the result dictionary in e.Result, where
 * EnvironmentTestsCompleted reads it back. The flags set along this path (Skipped, AllTestsDone,
 * TestsInProgress, AuthenticationFailed and the two Disable flags) feed UpdateButtonState through
 * the change handlers registered in the constructor. SiteUpgradeController collects the test
 * result and ignore reason for telemetry, which PageValidate uploads if the completion handler has
 * not already done so.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller;
using Obrotro.MetaInstaller.Analytics;
using Obrotro.MetaInstaller.Server.ComponentGroups;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.WizardFramework;
using Microsoft.Practices.Unity;

namespace Obrotro.MetaInstaller.UI.Pages.Server.ViewModels
{
    /// <summary>
    /// Owns a BackgroundWorker, so Dispose must run to stop any test run still going and release
    /// the worker.
    /// </summary>
    public sealed class ServerPreUpgradeSiteTestsPageViewModel : ServerPageViewModel, IDisposable
    {
        /// <summary>
        /// Counters copied from each EnvTestProgressModel in UpdateProgress. Completion logic
        /// compares _testsCompleted with _testsAvailable to decide whether every test ran.
        /// </summary>
        private int _testsAvailable;
        private int _testsCompleted;
        private int _testsNotRun;
        private int _testsSuccessful;
        private int _testsWithWarnings;
        private int _testsFailed;

        /// <summary>
        /// Display strings rebuilt from the counters with singular or plural resource formats.
        /// </summary>
        private string _testsSuccessfulMsg;
        private string _testsWithWarningsMsg;
        private string _testsFailedMsg;
        private string _testsNotRunMsg;
        private string _showMessageText;

        private string _progressText;
        private bool _allTestsDone;
        private bool _skipped;
        private bool _canceled;
        private bool _testsInProgress;
        /// <summary>
        /// False at the start of a run. It becomes true once UpdateProgress sees at least one
        /// completed test, and OnStopTests toggles it while waiting for the run to end.
        /// </summary>
        private bool _testsInProgressTransition;
        private bool _showRunTests;

        private bool _showRunTestsAgain;
        private SiteUpgradeStatus _siteUpgradeStatus;
        private bool _hasFailedTests;

        private bool _authenticationFailed;

        private bool _serviceNotRunning;

        private bool _serviceInstanceIssue;

        private bool _ShowCannotRunMessage;

        /// <summary>
        /// Set only in PageValidate, when memory is short, so that the low-memory package event is
        /// closed at most once there.
        /// </summary>
        private bool _lowMemoryCheckAlreadyPerformed = false;
        private string _pkgEventComponentName;
        private int _availablePhysicalMemory;
        private int _minimumMemoryRequired;

        /// <summary>
        /// Seeded from the stored user preference. The property setter writes any change back to
        /// that preference.
        /// </summary>
        private bool _ignoreSiteTestFailure = InstallationEnvironment.UserPrefs.IgnoreSiteTestFailure;
        /// <summary>
        /// Filled by the worker thread and handed to the completion handler through e.Result. The
        /// worker nulls it on its recognised exception paths, so the handler's null check guards
        /// those cases.
        /// </summary>
        private Dictionary<TestDefinition, List<TestResult>> _allResults;
        private BackgroundWorker _workerThread;
        private bool _disposed;

        /// <summary>
        /// Starts true and, unlike the catalog flag, is not reset in the constructor. Until
        /// PageActivate on Next runs the database version check, UpdateButtonState therefore leaves
        /// Next disabled except through the AuthenticationFailed and AlreadyUpgraded branches.
        /// </summary>
        private bool _disableNextButtonDueToSqlCheck = true;

        private bool _disableNextButtonDueToCatalogHostConnectionCheck = true;

        /// <summary>
        /// Link target shown in the dialog that appears when the database version cannot be
        /// detected or its check throws.
        /// </summary>
        private const string SQLDBCheck_UIMessage_VersionNotDetected_Link = @"https://support.example/article/sql-version-check";
        /// <summary>
        /// Link target shown in the dialog that appears when the LocalDB version check reports an
        /// unsupported version or throws.
        /// </summary>
        private const string SQLLocalDBCheck_UIMessage_Link = @"https://docs.example/upgrade/upgrade.html#replace-sql-server-express-localdb";

        public SimpleParameterCommand OpenPreliminarySiteTestsCommand { get; private set; }

        public ServerPreUpgradeSiteTestsPageViewModel(MainWindowViewModel mainWindowViewModel, ServerDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.ServerPreUpgradeSiteTests_PageTitle;
            NavigationTitle = PageTitle;

            // May be null when the broker services group is not registered. GetPageState returns
            // false in that case, and no selection handler is hooked below.
            ControllerGroup = BaseDataModel.GetComponentViewModel<BrokerServicesComponentGroup>();
            // Progress reaches the page through the UpdateProgress delegate passed to
            // EnvTestHelper rather than through this worker's ProgressChanged event, and
            // cancellation is read through the Canceled predicate.
            _workerThread = new BackgroundWorker();
            _workerThread.DoWork += RunEnvironmentTests;
            _workerThread.WorkerSupportsCancellation = true;
            _workerThread.WorkerReportsProgress = true;
            _workerThread.RunWorkerCompleted += EnvironmentTestsCompleted;

            // These setters raise change notifications before the handlers below are registered,
            // so UpdateButtonState does not run during this initial state setup.
            ShowRunTests = true;
            AllTestsDone = false;
            NextButtonEnabled = false;
            TestsInProgress = false;
            Canceled = false;
            HasFailedTests = false;
            AuthenticationFailed = false;
            ServiceNotRunning = false;
            ServiceInstanceIssue = false;
            ProgressText = string.Empty;
            ShowMessageText = string.Empty;
            LowMemoryCheckAlreadyPerformed = false;
            AvailablePhysicalMemory = 0;
            MinimumMemoryRequired = 0;
            DisableNextButtonDueToCatalogHostConnectionCheck = false;
            // Each command's CanExecute reads a flag. InvalidateRequerySuggested, called after
            // progress updates and on completion, makes bound buttons re-query these predicates.
            RunSiteTestsCommand = new SimpleParameterCommand(OnRunSiteTests, o => ShowRunTests);
            RunSiteTestsAgainCommand = new SimpleParameterCommand(OnRunSiteTestsAgain, o => AllTestsDone);
            SkipSiteTestsCommand = new SimpleParameterCommand(OnSkipTests, o => ShowRunTests);
            StopTestsCommand = new SimpleParameterCommand(OnStopTests, o => TestsInProgress);
            ViewReportCommand = new SimpleParameterCommand(OnViewReport, o => AllTestsDone);
            // These reuse the normal run and skip handlers but are enabled only while the
            // cannot-run message is shown, e.g. after the site reports it is already upgraded.
            RunSiteTestsAlreadyUpgradedCommand = new SimpleParameterCommand(OnRunSiteTests, o => ShowCannotRunMessage);
            SkipSiteTestsAlreadyUpgradedCommand = new SimpleParameterCommand(OnSkipTests, o => ShowCannotRunMessage);
            // GetPageState has side effects: it queries the site upgrade status and sets the
            // message and run flags, so construction already contacts EnvTestHelper.
            Enabled = GetPageState();

            OpenPreliminarySiteTestsCommand = new SimpleParameterCommand(OpenPreliminarySiteTestsLink, o => true);

            if (ControllerGroup != null)
            {
                // Re-evaluates whether the page is enabled whenever the controller group is
                // selected or deselected.
                RegisterOnPropertyChangedHandler(() => ControllerGroup.IsSelected, ComponentGroupSelectionChanged);
            }
            // Every flag that affects navigation recomputes the Back, Next and Run button state
            // through UpdateButtonState.
            RegisterOnPropertyChangedHandler(() => AllTestsDone, UpdateButtonState);
            RegisterOnPropertyChangedHandler(() => Skipped, UpdateButtonState);
            RegisterOnPropertyChangedHandler(() => Canceled, UpdateButtonState);
            RegisterOnPropertyChangedHandler(() => TestsInProgress, UpdateButtonState);
            RegisterOnPropertyChangedHandler(() => TestsInProgressTransition, UpdateButtonState);
            RegisterOnPropertyChangedHandler(() => IgnoreSiteTestFailure, UpdateButtonState);
            RegisterOnPropertyChangedHandler(() => HasFailedTests, UpdateButtonState);
            RegisterOnPropertyChangedHandler(() => AuthenticationFailed, UpdateButtonState);
        }

        public ComponentGroupViewModel ControllerGroup { get; private set; }

        public bool AllTestsDone
        {
            get { return _allTestsDone; }
            set { OnPropertyChanged(ref _allTestsDone, value, () => AllTestsDone); }
        }

        public bool Skipped
        {
            get { return _skipped; }
            set
            {
                // The change notification also triggers UpdateButtonState, which recomputes Next
                // again. The direct assignment below uses the same skip condition, e.g. Skipped
                // true with both Disable flags false gives Next enabled.
                OnPropertyChanged(ref _skipped, value, () => Skipped);
                NextButtonEnabled = Skipped && !DisableNextButtonDueToCatalogHostConnectionCheck && !DisableNextButtonDueToSqlCheck;
            }
        }

        public bool Canceled
        {
            get { return _canceled; }
            set
            {
                OnPropertyChanged(ref _canceled, value, () => Canceled);
            }
        }

        public int TestsAvailable
        {
            get { return _testsAvailable; }
            set { OnPropertyChanged(ref _testsAvailable, value, () => TestsAvailable); }
        }

        public int TestsCompleted
        {
            get { return _testsCompleted; }
            set { OnPropertyChanged(ref _testsCompleted, value, () => TestsCompleted); }
        }

        public bool TestsInProgress
        {
            get { return _testsInProgress; }
            set { OnPropertyChanged(ref _testsInProgress, value, () => TestsInProgress); }
        }

        public bool TestsInProgressTransition
        {
            get { return _testsInProgressTransition; }
            set { OnPropertyChanged(ref _testsInProgressTransition, value, () => TestsInProgressTransition); }
        }

        public int TestsNotRun
        {
            get { return _testsNotRun; }
            set { OnPropertyChanged(ref _testsNotRun, value, () => TestsNotRun); }
        }

        public int TestsSuccessful
        {
            get { return _testsSuccessful; }
            set { OnPropertyChanged(ref _testsSuccessful, value, () => TestsSuccessful); }
        }

        public int TestsFailed
        {
            get { return _testsFailed; }
            set { OnPropertyChanged(ref _testsFailed, value, () => TestsFailed); }
        }

        public int TestsWithWarnings
        {
            get { return _testsWithWarnings; }
            set { OnPropertyChanged(ref _testsWithWarnings, value, () => TestsWithWarnings); }
        }

        public string SuccessfulText
        {
            get { return _testsSuccessfulMsg; }
            set { OnPropertyChanged(ref _testsSuccessfulMsg, value, () => SuccessfulText); }
        }

        public string WarningText
        {
            get { return _testsWithWarningsMsg; }
            set { OnPropertyChanged(ref _testsWithWarningsMsg, value, () => WarningText); }
        }

        public string FailedText
        {
            get { return _testsFailedMsg; }
            set { OnPropertyChanged(ref _testsFailedMsg, value, () => FailedText); }
        }

        public string NotRunText
        {
            get { return _testsNotRunMsg; }
            set { OnPropertyChanged(ref _testsNotRunMsg, value, () => NotRunText); }
        }

        public string ShowMessageText
        {
            get { return _showMessageText; }
            set { OnPropertyChanged(ref _showMessageText, value, () => ShowMessageText); }
        }

        public bool ShowRunTests
        {
            get { return _showRunTests; }
            set { OnPropertyChanged(ref _showRunTests, value, () => ShowRunTests); }
        }

        public bool ShowRunTestsAgain
        {
            get { return _showRunTestsAgain; }
            set { OnPropertyChanged(ref _showRunTestsAgain, value, () => ShowRunTestsAgain); }
        }

        public bool HasFailedTests
        {
            get { return _hasFailedTests; }
            set { OnPropertyChanged(ref _hasFailedTests, value, () => HasFailedTests); }
        }

        public bool AuthenticationFailed
        {
            get { return _authenticationFailed; }
            set { OnPropertyChanged(ref _authenticationFailed, value, () => AuthenticationFailed); }
        }

        public bool ServiceNotRunning
        {
            get { return _serviceNotRunning; }
            set { OnPropertyChanged(ref _serviceNotRunning, value, () => ServiceNotRunning); }
        }

        public bool ServiceInstanceIssue
        {
            get { return _serviceInstanceIssue; }
            set { OnPropertyChanged(ref _serviceInstanceIssue, value, () => ServiceInstanceIssue); }
        }

        public bool ShowCannotRunMessage
        {
            get { return _ShowCannotRunMessage; }
            set { OnPropertyChanged(ref _ShowCannotRunMessage, value, () => ShowCannotRunMessage); }
        }

        /// <summary>
        /// These four properties raise no change notification. They only carry values between
        /// PageActivate, PageValidate and WizardCanceled.
        /// </summary>
        public bool LowMemoryCheckAlreadyPerformed
        {
            get
            {
                return _lowMemoryCheckAlreadyPerformed;
            }
            set
            {
                _lowMemoryCheckAlreadyPerformed = value;
            }
        }

        public string PkgEventComponentName
        {
            get
            {
                return _pkgEventComponentName;
            }
            set
            {
                _pkgEventComponentName = value;
            }
        }

        public int AvailablePhysicalMemory
        {
            get
            {
                return _availablePhysicalMemory;
            }
            set
            {
                _availablePhysicalMemory = value;
            }
        }

        public int MinimumMemoryRequired
        {
            get
            {
                return _minimumMemoryRequired;
            }
            set
            {
                _minimumMemoryRequired = value;
            }
        }


        /// <summary>
        /// The preference is written before the notification, so the registered UpdateButtonState
        /// sees the new value. This matters after an authentication failure, where Next follows
        /// this flag.
        /// </summary>
        public bool IgnoreSiteTestFailure
        {
            get { return _ignoreSiteTestFailure; }
            set
            {
                InstallationEnvironment.UserPrefs.IgnoreSiteTestFailure = value;
                OnPropertyChanged(ref _ignoreSiteTestFailure, value, () => IgnoreSiteTestFailure);
            }
        }

        public bool DisableNextButtonDueToSqlCheck
        {
            get { return _disableNextButtonDueToSqlCheck; }
            set { OnPropertyChanged(ref _disableNextButtonDueToSqlCheck, value, () => DisableNextButtonDueToSqlCheck); }
        }

        public bool DisableNextButtonDueToCatalogHostConnectionCheck
        {
            get { return _disableNextButtonDueToCatalogHostConnectionCheck; }
            set { OnPropertyChanged(ref _disableNextButtonDueToCatalogHostConnectionCheck, value, () => DisableNextButtonDueToCatalogHostConnectionCheck); }
        }

        public SiteUpgradeStatus UpgradeStatus
        {
            get { return _siteUpgradeStatus; }
            set { OnPropertyChanged(ref _siteUpgradeStatus, value, () => UpgradeStatus); }
        }

        /// <summary>
        /// Back is enabled only when no run is active and neither the SQL nor the catalog-host
        /// check blocks. Next follows a precedence. A clear skip enables it. Otherwise an
        /// authentication failure makes Next follow IgnoreSiteTestFailure. Otherwise Next needs
        /// Skipped or AllTestsDone plus both checks clear. Example: AllTestsDone true with both
        /// flags false gives Next true, and the same case with DisableNextButtonDueToSqlCheck true
        /// gives Next false.
        /// </summary>
        public void UpdateButtonState()
        {
            BackButtonEnabled = !TestsInProgress && !DisableNextButtonDueToSqlCheck && !DisableNextButtonDueToCatalogHostConnectionCheck;
            Log.TraceMsg("DisableNextButtonDueToSqlCheck {0}", DisableNextButtonDueToSqlCheck);
            Log.TraceMsg("DisableNextButtonDueToCatalogHostConnectionCheck {0}", DisableNextButtonDueToCatalogHostConnectionCheck);
            if (Skipped && !DisableNextButtonDueToSqlCheck && !DisableNextButtonDueToCatalogHostConnectionCheck)
            {
                NextButtonEnabled = true;
            }
            else if (AuthenticationFailed)
            {
                NextButtonEnabled = IgnoreSiteTestFailure;
            }
            else
            {
                NextButtonEnabled = (Skipped || AllTestsDone) && !DisableNextButtonDueToSqlCheck && !DisableNextButtonDueToCatalogHostConnectionCheck;
            }

            // An already upgraded site overrides every earlier branch, because its tests cannot
            // run and must not block the wizard.
            if (UpgradeStatus == SiteUpgradeStatus.AlreadyUpgraded)
            {
                NextButtonEnabled = true;
            }

            // The Run button shows only when there are no finished results and no run is active.
            ShowRunTests = !AllTestsDone && !TestsInProgress;
        }

        public string ProgressText
        {
            get { return _progressText; }
            set { OnPropertyChanged(ref _progressText, value, () => ProgressText); }
        }

        public ICommand RunSiteTestsCommand { get; private set; }
        public ICommand RunSiteTestsAgainCommand { get; private set; }
        public ICommand RunSiteTestsAlreadyUpgradedCommand { get; private set; }
        public ICommand SkipSiteTestsAlreadyUpgradedCommand { get; private set; }
        public ICommand SkipSiteTestsCommand { get; private set; }
        public ICommand StopTestsCommand { get; private set; }
        public ICommand ViewReportCommand { get; private set; }

        #region IDisposable methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call returns at once because of _disposed. If a run is active, Canceled is
        /// raised so the cancel predicate given to EnvTestHelper sees it, and then cancellation is
        /// requested on the worker. Pending window messages are pumped until the worker is no
        /// longer busy, and only then is it disposed and released.
        /// </summary>
        internal void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (_workerThread.IsBusy)
            {
                Canceled = true;
                _workerThread.CancelAsync();
            }

            while (_workerThread.IsBusy)
            {
                Application.DoEvents();
            }

            _workerThread.Dispose();
            _workerThread = null;

            _disposed = true;
        }

        #endregion // IDisposable methods

        #region Commands

        /// <summary>
        /// Each call toggles skipping, so the same command both skips and un-skips. The recorded
        /// ignore reason follows the new state: "Skipped" when on, "None" when off.
        /// </summary>
        void OnSkipTests(object obj)
        {
            Skipped = !Skipped;
            ShowRunTests = true;
            ShowCannotRunMessage = false;
            if (Skipped)
            {
                SiteUpgradeController.SetIgnoreReason("Skipped");
            }
            else
            {
                SiteUpgradeController.SetIgnoreReason("None");
            }
        }

        /// <summary>
        /// The warning dialog offers Stop first and Continue second. Any return other than 0 keeps
        /// the tests running. After the user confirms, Canceled signals the worker. The loop then
        /// pumps messages until EnvironmentTestsCompleted clears TestsInProgress, and only after
        /// that is the Run button restored.
        /// </summary>
        void OnStopTests(object obj)
        {
            // Runs before the confirmation dialog, so controller data is cleared even when the
            // user then chooses to continue.
            SiteUpgradeController.ClearData();
            var dh = InstallationEnvironment.Container.Resolve<IDialogHost>();
            var md = InstallationEnvironment.Container.Resolve<IMessageDialog>();
            var btnlist = new Collection<string>
            {
                PageStrings.ServerPreUpgradeSiteTests_StopTests_ButtonLabel, //Continue to Stop Tests
                PageStrings.ServerPreUpgradeSiteTests_ContinueTests_ButtonLabel //Continue to Run Tests
            };

            if (md.ShowMessage(dh, MessageDialogIcon.Warning, PageStrings.ServerPreUpgradeSiteTest_CancelWarningMessage, btnlist, 1) != 0)
                return;

            Canceled = true;
            TestsInProgressTransition = false;
            while (TestsInProgress)
            {
                Application.DoEvents();
            }

            TestsInProgress = false;
            TestsInProgressTransition = true;
            ShowRunTests = true;
            ShowCannotRunMessage = false;
        }

        /// <summary>
        /// Opens the HTML report under the log folder. RunEnvironmentTests writes that file only
        /// for a run that was not canceled and returned results, so after other runs the error path
        /// reports the missing file instead.
        /// </summary>
        void OnViewReport(object obj)
        {
            string reportFile = Path.Combine(Log.DefaultLogPath, "PreliminarySiteTestResult.html");
            if (File.Exists(reportFile))
            {
                CoreUtilities.OpenUrl(reportFile);
            }
            else
            {
                CoreUtilities.ReportError(String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_HealthReport_Error, reportFile));
            }
        }

        /// <summary>
        /// Runs after the worker finishes and starts by clearing the in-progress state. The site
        /// upgrade status is queried afresh, so an already upgraded site short-circuits into the
        /// cannot-run message and never reads the results. Otherwise results count as complete only
        /// when the run was not canceled and every available test completed. Example: 12 available,
        /// 12 completed and 2 failed gives AllTestsDone true, HasFailedTests true and a "Fail"
        /// result. With 11 completed, AllTestsDone stays false.
        /// </summary>
        void EnvironmentTestsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ShowRunTests = false;
            TestsInProgress = false;
            UpgradeStatus = EnvTestHelper.GetSiteUpgradeStatus();
            if (UpgradeStatus == SiteUpgradeStatus.AlreadyUpgraded)
            {
                ShowCannotRunMessage = true;
                ShowMessageText = PageStrings.ServerPreUpgradeSiteTests_AlreadyUpgradedMessage;
                NextButtonEnabled = true;
                SiteUpgradeController.SetIgnoreReason("AlreadyUpgraded");
                Log.TraceMsg("Env Tests completed. Site Already Upgraded");
            }
            else
            {
                // e.Result is null when the worker returned early from a recognised exception,
                // which skips straight to the diagnosis branches below.
                _allResults = e.Result as Dictionary<TestDefinition, List<TestResult>>;
                if (_allResults != null && _allResults.Any())
                {
                    EnvTestHelper.ProcessResults(_allResults);
                    EnvTestHelper.PrintFailureDetails(_allResults);
                    if (!Canceled && TestsAvailable > 0 && TestsCompleted == TestsAvailable)
                    {
                        Log.TraceMsg("All Env Test Execution Completed");
                        AllTestsDone = true;
                        HasFailedTests = TestsFailed > 0;
                        if (TestsFailed > 0)
                        {
                            SiteUpgradeController.SetTestResult("Fail");
                            // Counts the result lists containing an Error result whose component
                            // explanation mentions an OutOfMemoryException. A count above zero
                            // shows a retry warning in addition to the "Fail" result.
                            if (_allResults.Values.Count(r => r.Any(s => s.ResultStatus == TestResultStatus.Error && s.TestComponents.Any(t => t.TestComponentResults.Any(u => u.Explanation.Contains("System.OutOfMemoryException"))))) > 0)
                            {
                                var dh = InstallationEnvironment.Container.Resolve<IDialogHost>();
                                var md = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                                var outOfMemoryBtnlist = new Collection<string>
                                {
                                    PageStrings.ServerPreUpgradeSiteTests_Ok_ButtonLabel //OK
                                };
                                md.ShowMessage(dh, MessageDialogIcon.Warning, PageStrings.ServerPreUpgradeSiteTest_OutOfMemoryRetryMessage, outOfMemoryBtnlist, 1);

                            }
                        }
                        else
                        {
                            SiteUpgradeController.SetTestResult("Pass");
                        }
                    }
                }
                // A failure gets a second status check, because an already upgraded or stopped
                // service explains the failure better than the raw test results. AlreadyUpgraded
                // takes precedence, then ServiceNotRunning, then the authentication error.
                if (!Canceled && (AuthenticationFailed || HasFailedTests))
                {
                    SiteUpgradeStatus authStatus = EnvTestHelper.GetSiteUpgradeStatus();
                    if (authStatus == SiteUpgradeStatus.AlreadyUpgraded)
                    {
                        ShowCannotRunMessage = true;
                        ShowMessageText = PageStrings.ServerPreUpgradeSiteTests_AlreadyUpgradedMessage;
                        NextButtonEnabled = true;
                        SiteUpgradeController.SetIgnoreReason("AlreadyUpgraded");
                    }
                    else if (authStatus == SiteUpgradeStatus.ServiceNotRunning)
                    {
                        SiteUpgradeController.SetTestResult("Fail");
                        SiteUpgradeController.SetIgnoreReason("ServiceNotRunning");
                        var dh = InstallationEnvironment.Container.Resolve<IDialogHost>();
                        var md = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                        var btnlist = new Collection<string>
                        {
                            PageStrings.ServerPreUpgradeSiteTests_Ok_ButtonLabel //OK
                        };

                        md.ShowMessage(dh, MessageDialogIcon.Warning, PageStrings.ServerPreUpgradeSiteTests_ServiceError_Message, btnlist, 1);
                    }
                    else if (AuthenticationFailed)
                    {
                        SiteUpgradeController.SetTestResult("Fail");
                        SiteUpgradeController.SetIgnoreReason("PermissionDenied");
                        var dh = InstallationEnvironment.Container.Resolve<IDialogHost>();
                        var md = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                        var btnlist = new Collection<string>
                            {
                                PageStrings.ServerPreUpgradeSiteTests_Ok_ButtonLabel //OK
                            };

                        md.ShowMessage(dh, MessageDialogIcon.Warning, PageStrings.ServerPreUpgradeSiteTests_AuthError_Message, btnlist, 1);
                    }
                }
                else if (UpgradeStatus == SiteUpgradeStatus.ServiceNotRunning)
                {
                    SiteUpgradeController.SetTestResult("Fail");
                    SiteUpgradeController.SetIgnoreReason("ServiceNotRunning");
                    var dh = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    var md = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                    var servicebtnlist = new Collection<string>
                    {
                        PageStrings.ServerPreUpgradeSiteTests_Ok_ButtonLabel //OK
                    };
                    md.ShowMessage(dh, MessageDialogIcon.Warning, PageStrings.ServerPreUpgradeSiteTests_ServiceError_Message, servicebtnlist, 1);
                }
                else if (ServiceInstanceIssue)
                {
                    _allResults = null;
                    var dh = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    var md = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                    var servicebtnlist = new Collection<string>
                    {
                        PageStrings.ServerPreUpgradeSiteTests_Ok_ButtonLabel //OK
                    };
                    md.ShowMessage(dh, MessageDialogIcon.Warning, PageStrings.ServerPreUpgradeSiteTests_ServiceInstanceIssueMessage, servicebtnlist, 1);
                }
                // A canceled run returns the page to its pre-run state, so that Run is offered
                // again and no partial results count as done.
                if (Canceled)
                {
                    ShowRunTests = true;
                    AllTestsDone = false;
                    TestsInProgress = false;
                }
            }
            // Telemetry is sent for every completed or failed run except a canceled one or an
            // already upgraded site.
            if (!Canceled && UpgradeStatus != SiteUpgradeStatus.AlreadyUpgraded)
            {
                SiteUpgradeController.UploadSiteUpgradeTelemetry();
            }
            SimpleParameterCommand.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Called by EnvTestHelper during a run, so it executes on the worker thread. A null model
        /// is ignored, and so is any update after cancellation, which keeps the counters fixed once
        /// the user stops. Each text picks a singular or plural format from its count, e.g.
        /// TestsFailed 1 uses the singular form while 0 or 3 use the plural form.
        /// </summary>
        public void UpdateProgress(EnvTestProgressModel progressModel)
        {
            if (progressModel != null && !Canceled)
            {
                TestsAvailable = progressModel.TestsAvailable;
                TestsCompleted = progressModel.TestsCompleted;
                TestsNotRun = progressModel.TestsNotRun;
                TestsSuccessful = progressModel.TestsSucceeded;
                TestsWithWarnings = progressModel.TestsWithWarnings;
                TestsFailed = progressModel.TestsFailed;

                // The first completed test marks the run as past its start-up phase. This change
                // notification also recomputes the buttons.
                if (TestsCompleted > 0)
                {
                    TestsInProgressTransition = true;
                }

                ProgressText = string.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_ProgressText, TestsCompleted, TestsAvailable);
                SuccessfulText = TestsSuccessful == 1 ? String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Successful_Singular, TestsSuccessful) :
                                    String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Successful_Plural, TestsSuccessful);
                WarningText = TestsWithWarnings == 1 ? String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Warning_Singular, TestsWithWarnings) :
                                    String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Warning_Plural, TestsWithWarnings);
                FailedText = TestsFailed == 1 ? String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Failed_Singular, TestsFailed) :
                                    String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Failed_Plural, TestsFailed);
                NotRunText = TestsNotRun == 1 ? String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_NotRun_Singular, TestsNotRun) :
                                    String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_NotRun_Plural, TestsNotRun);
            }
            // Runs even for ignored updates, so command availability is refreshed on every
            // callback.
            SimpleParameterCommand.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Worker-thread body, guarded by the same feature, selection, upgrading and not-resuming
        /// conditions as GetPageState. When the guard fails nothing runs, and e.Result receives
        /// whatever _allResults currently holds. Exceptions are mapped to a test result, an ignore
        /// reason and flags for the completion handler. The recognised service-instance and
        /// service-state exceptions return early, which skips the report and leaves e.Result null.
        /// </summary>
        void RunEnvironmentTests(object sender, DoWorkEventArgs e)
        {
            var brokerServicesViewModel = BaseDataModel.GetComponentViewModel<BrokerServicesComponentGroup>();
            if (EnabledFeatures.CheckSiteStateBeforeUpgradePoi && brokerServicesViewModel.IsSelected && InstallationEnvironment.Upgrading && !InstallationEnvironment.UserPrefs.InstallationResuming)
            {
                ProgressText = string.Empty;
                TestsInProgress = true;
                AuthenticationFailed = false;
                ServiceInstanceIssue = false;
                HasFailedTests = false;
                // The chained assignment zeroes every counter except TestsAvailable, which only
                // the first progress update replaces.
                TestsSuccessful = TestsWithWarnings = TestsFailed = TestsNotRun = TestsCompleted = 0;
                Canceled = false;
                // With all counters at zero, each text takes its plural format, so the display
                // shows zero counts before the first progress callback.
                SuccessfulText = TestsSuccessful == 1 ? String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Successful_Singular, TestsSuccessful) :
                                    String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Successful_Plural, TestsSuccessful);
                WarningText = TestsWithWarnings == 1 ? String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Warning_Singular, TestsWithWarnings) :
                                    String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Warning_Plural, TestsWithWarnings);
                FailedText = TestsFailed == 1 ? String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Failed_Singular, TestsFailed) :
                                    String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Failed_Plural, TestsFailed);
                NotRunText = TestsNotRun == 1 ? String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_NotRun_Singular, TestsNotRun) :
                                    String.Format(CultureInfo.CurrentCulture, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_NotRun_Plural, TestsNotRun);
                try
                {
                    // UpdateProgress receives live counts, and the lambda lets the helper poll
                    // Canceled between tests.
                    _allResults = EnvTestHelper.RunAllEnvironmentTests(UpdateProgress, () => Canceled);
                    if (!Canceled)
                    {
                        // Finish is called only for a run that was not canceled. A stopped run
                        // leaves the controller's collected data unfinished.
                        SiteUpgradeController.Finish();
                    }
                }
                catch (System.Management.Automation.CmdletInvocationException cie)
                {
                    _allResults = null;
                    if (cie.Message.Contains("The associated message was None of the service instances retrieved from the configuration service match the requested client profile"))
                    {
                        ServiceInstanceIssue = true;
                        ShowMessageText = PageStrings.ServerPreUpgradeSiteTests_ServiceInstanceIssueMessage;
                        SiteUpgradeController.SetTestResult("Fail");
                        SiteUpgradeController.SetIgnoreReason("ServiceInstanceIssue");
                        return;
                    }
                    else if (cie.Message.Contains("Object reference not set to an instance of an object"))
                    {
                        ServiceInstanceIssue = true;
                        ShowMessageText = PageStrings.ServerPreUpgradeSiteTests_ServiceInstanceIssueMessage;
                        SiteUpgradeController.SetTestResult("Fail");
                        SiteUpgradeController.SetIgnoreReason("NoEnvTests");
                        return;
                    }
                    else
                    {
                        AuthenticationFailed = true;
                        SiteUpgradeController.SetTestResult("Fail");
                        SiteUpgradeController.SetIgnoreReason("PermissionDenied");
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    _allResults = null;
                    AuthenticationFailed = true;
                    SiteUpgradeController.SetTestResult("Fail");
                    SiteUpgradeController.SetIgnoreReason("PermissionDenied");
                }
                catch (InvalidOperationException ioe)
                {
                    _allResults = null;
                    if (ioe.Message.Contains("Issues discovered while checking Service State and Instance Registrations."))
                    {
                        ServiceInstanceIssue = true;
                        ShowMessageText = PageStrings.ServerPreUpgradeSiteTests_ServiceInstanceIssueMessage;
                        SiteUpgradeController.SetTestResult("Fail");
                        SiteUpgradeController.SetIgnoreReason("ServiceInstanceIssue");
                    }
                    else
                    {
                        ServiceNotRunning = true;
                        SiteUpgradeController.SetTestResult("Fail");
                        SiteUpgradeController.SetIgnoreReason("ServiceNotRunning");
                    }
                    return;
                }
                catch (Exception ex)
                {
                    SiteUpgradeController.SetTestResult("Fail");
                    SiteUpgradeController.SetIgnoreReason("Unknown");
                    Log.TraceMsg("Unknown exception occured : {0}", ex.Message);
                    HasFailedTests = true;
                }

                if (_allResults != null && _allResults.Any())
                {
                    EnvTestHelper.ProcessResults(_allResults);
                    // A run fails when any test failed or when the other categories do not add up
                    // to the total. Example: total 10 with 7 successful, 1 warning, 1 not run and
                    // 0 failed sums to 9, which is not 10, so the run is marked "Fail".
                    if (EnvTestHelper.FailedTestCount > 0 || (EnvTestHelper.SuccessTestCount + EnvTestHelper.NotRunTestCount + EnvTestHelper.WarnTestCount != EnvTestHelper.TotalTestCount))
                    {
                        SiteUpgradeController.SetTestResult("Fail");
                        HasFailedTests = true;
                    }
                    if (Canceled)
                    {
                        Log.TraceMsg("HTML report is not generated because the environment tests were canceled by the user.");
                    }
                    else
                    {
                        EnvTestHtmlReportHelper.ConstructTestReport(_allResults);
                        Log.TraceMsg("Site Test Results HTML Report is at " + Path.Combine(Log.DefaultLogPath, "PreliminarySiteTestResult.html"));
                    }
                }
                // After a permission failure the site status is read again. An already upgraded
                // site then turns the page into the cannot-run message with Next enabled, instead
                // of showing an authentication error.
                if (!Canceled && AuthenticationFailed)
                {
                    SiteUpgradeStatus authStatus = EnvTestHelper.GetSiteUpgradeStatus();
                    if (authStatus == SiteUpgradeStatus.AlreadyUpgraded)
                    {
                        ShowCannotRunMessage = true;
                        ShowMessageText = PageStrings.ServerPreUpgradeSiteTests_AlreadyUpgradedMessage;
                        NextButtonEnabled = true;
                    }
                }
            }
            // The completion handler reads this value, not _allResults, which keeps the handoff
            // explicit across threads.
            e.Result = _allResults;
        }

        /// <summary>
        /// Clears previous outcomes before starting so that UpdateButtonState hides Run and
        /// disables Next and Back for the duration. RunWorkerAsync throws if the worker is still
        /// busy. The ShowRunTests predicate normally prevents that, because ShowRunTests becomes
        /// false while TestsInProgress is true.
        /// </summary>
        void OnRunSiteTests(object obj)
        {
            Canceled = false;
            Skipped = false;
            AllTestsDone = false;
            TestsInProgress = true;
            TestsInProgressTransition = false;
            _workerThread.RunWorkerAsync();
        }

        /// <summary>
        /// Performs the same reset and start as OnRunSiteTests, but is enabled only once
        /// AllTestsDone is true.
        /// </summary>
        void OnRunSiteTestsAgain(object obj)
        {
            Canceled = false;
            Skipped = false;
            AllTestsDone = false;
            TestsInProgress = true;
            TestsInProgressTransition = false;
            _workerThread.RunWorkerAsync();
        }

        #endregion // Commands

        /// <summary>
        /// Opens the learn-more target through the shell with the "open" verb. A failure to start
        /// is only logged, and the Process object is disposed either way.
        /// </summary>
        private void OpenPreliminarySiteTestsLink(object o)
        {
            Process process = new Process
            {
                StartInfo =
                {
                    UseShellExecute = true,
                    RedirectStandardOutput = false,
                    FileName = PageStrings.ServerPreUpgradeSiteTests_LearnMoreTarget,
                    Verb = "open"
                }
            };

            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
            }

            process.Dispose();
        }

        private void ComponentGroupSelectionChanged()
        {
            Enabled = GetPageState();
        }

        /// <summary>
        /// Decides whether the page takes part in the wizard and prepares its message state. It
        /// returns false when the base state is off, the controller group is missing or deselected,
        /// the feature is off, broker services are deselected, the installer is not upgrading or
        /// the installation is resuming. After querying the module paths and site status, an
        /// already upgraded site disables the page. Service-instance and permission problems keep
        /// it enabled with the cannot-run message. Any other status presents the normal Run option.
        /// </summary>
        public override bool GetPageState()
        {
            bool enabled = base.GetPageState();

            // This page is never completed
            IsCompletedPage = false;

            // Check to see if ControllerGroup is registered
            if (ControllerGroup == null)
                return false;

            var brokerServicesViewModel = BaseDataModel.GetComponentViewModel<BrokerServicesComponentGroup>();
            if (!enabled || !ControllerGroup.IsSelected || !EnabledFeatures.CheckSiteStateBeforeUpgradePoi || !brokerServicesViewModel.IsSelected || !InstallationEnvironment.Upgrading || InstallationEnvironment.UserPrefs.InstallationResuming)
                return false;

            AuthenticationFailed = false;
            EnvTestHelper.GetConfigTestModulePath();
            UpgradeStatus = EnvTestHelper.GetSiteUpgradeStatus();
            EnvTestHelper.GetEnvTestModulePath();
            // Returning false here removes the page for a site that has started upgrading,
            // although the cannot-run message state is still prepared.
            if (UpgradeStatus == SiteUpgradeStatus.AlreadyUpgraded)
            {
                HasFailedTests = false;
                AuthenticationFailed = false;
                ShowCannotRunMessage = true;
                ShowMessageText = PageStrings.ServerPreUpgradeSiteTests_AlreadyUpgradedMessage;
                ShowRunTests = true;
                TestsInProgress = false;
                Log.TraceMsg("At least one of the delivery controllers on this site has started upgrading. So, site tests are skipped.");
                return false;
            }

            if (UpgradeStatus == SiteUpgradeStatus.ServiceInstanceIssue)
            {
                ShowCannotRunMessage = true;
                ShowRunTests = true;
                TestsInProgress = false;
                AuthenticationFailed = false;
                ShowMessageText = PageStrings.ServerPreUpgradeSiteTests_ServiceInstanceIssueMessage;
                return true;
            }

            // Permission denied sets AuthenticationFailed, so UpdateButtonState ties Next to the
            // ignore-failure preference until tests succeed.
            if (UpgradeStatus == SiteUpgradeStatus.PermissionDenied)
            {
                ShowCannotRunMessage = true;
                ShowRunTests = true;
                TestsInProgress = false;
                AuthenticationFailed = true;
                ShowMessageText = PageStrings.ServerPreUpgradeSiteTests_AuthError_Message;
                Log.TraceMsg("The user does not have enough permissions to check site status or run site tests.");
                return true;
            }

            ShowCannotRunMessage = false;
            ShowRunTests = true;
            TestsInProgress = false;
            Log.TraceMsg("It is necessary to run sites tests before upgrading this site.");
            return true;
        }

        /// <summary>
        /// On Next with broker services selected, three checks run before the buttons are
        /// recomputed. An unsupported site configuration blocks Next through the catalog-host flag.
        /// A physical memory shortfall only warns. An unsupported database version blocks Next
        /// through the SQL flag. An undetected database version or a failed check, and the LocalDB
        /// check in any outcome, only show dialogs. The final UpdateButtonState recomputes
        /// BackButtonEnabled from those flags, which replaces the Back values assigned inside the
        /// checks.
        /// </summary>
        public override Result PageActivate(WizardOperation action)
        {
            var brokerServicesViewModel = BaseDataModel.GetComponentViewModel<BrokerServicesComponentGroup>();
            if (brokerServicesViewModel.IsSelected && action == WizardOperation.Next)
            {
                if (EnvTestHelper.IsUnsupportedSiteConfigurationPresent())
                {
                    Log.TraceErr(String.Format(CultureInfo.InvariantCulture, PageStrings.UnsupportedConfiguration, Log.DefaultLogPath));
                    var dh = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    var md = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                    var messagebtnlist = new Collection<string>
                    {
                        PageStrings.ServerPreUpgradeSiteTests_Ok_ButtonLabel //OK
                    };

                    md.ShowMessage(dh, MessageDialogIcon.Warning, String.Format(CultureInfo.InvariantCulture, PageStrings.UnsupportedConfiguration, Log.DefaultLogPath), messagebtnlist, 1);

                    BackButtonEnabled = false;
                    DisableNextButtonDueToCatalogHostConnectionCheck = true;
                }
                else
                {
                    BackButtonEnabled = true;
                    DisableNextButtonDueToCatalogHostConnectionCheck = false;
                }
            }
            // check for memory requirement!!!!
            if (brokerServicesViewModel.IsSelected && !LowMemoryCheckAlreadyPerformed && action == WizardOperation.Next)
            {
                var brokerService = InstallationEnvironment.AvailableInstallationGroups.First(x => x is BrokerServicesComponentGroup);
                PkgEventComponentName = brokerService != null ? brokerService.GetType().Name : "Controller";
                // The required and available figures are compared directly. Example: 4000
                // available against 6000 required shows the warning, while 6000 against 6000 does
                // not.
                MinimumMemoryRequired = brokerService != null ? brokerService.TotalPhysicalMemoryRequired : 5120;
                AvailablePhysicalMemory = CoreUtilities.GetTotalPhysicalMemory();
                if (AvailablePhysicalMemory < MinimumMemoryRequired)
                {
                    Log.TraceMsg(String.Format(CultureInfo.CurrentCulture, PageStrings.PhysicalMemoryCheck_UIMessage));
                    var dh = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    var md = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                    var memoryBtnlist = new Collection<string> { PageStrings.PhysicalMemoryCheck_ButtonLabel };
                    md.ShowMessage(dh, MessageDialogIcon.Warning, PageStrings.PhysicalMemoryCheck_UIMessage, memoryBtnlist);
                }
                Log.TraceMsg("Required:" + MinimumMemoryRequired.ToString(CultureInfo.InvariantCulture) + ",Actual:" + AvailablePhysicalMemory.ToString(CultureInfo.InvariantCulture));
            }

            // These two checks share one dialog host and message dialog. Only the first one can
            // set DisableNextButtonDueToSqlCheck to true, and then only for DBVersionNotSupported.
            // The LocalDB check never changes either Disable flag.
            if (brokerServicesViewModel.IsSelected && action == WizardOperation.Next)
            {
                var dh = InstallationEnvironment.Container.Resolve<IDialogHost>();
                var md = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                var messagebtnlist = new Collection<string>
                {
                    PageStrings.SQLDBCheck_ButtonLabel // OK
                };
                try
                {
                    EnvTestHelper.DBVersionResult verResult = EnvTestHelper.IsDBVersionSupported();
                    switch(verResult)
                    {
                        case (EnvTestHelper.DBVersionResult.DBVersionSupported):
                        {
                            BackButtonEnabled = true;
                            DisableNextButtonDueToSqlCheck = false;
                            break;
                        }
                        case (EnvTestHelper.DBVersionResult.DBVersionNotSupported):
                        {
                            BackButtonEnabled = false;
                            DisableNextButtonDueToSqlCheck = true;
                            md.ShowMessage(dh, MessageDialogIcon.Warning, PageStrings.SQLDBCheck_UIMessage_LowerVersion, messagebtnlist);
                            break;
                        }
                        case (EnvTestHelper.DBVersionResult.DBVersionNotDetected):
                        {
                            BackButtonEnabled = true;
                            DisableNextButtonDueToSqlCheck = false;
                            DialogViewModel msgDialog = new DialogViewModel(InstallationEnvironment.Container, InstallationEnvironment.Manager.ProductName.MetaInstallerArpName, PageStrings.SQLDBCheck_UIMessage_VersionNotDetected_Prefix, PageStrings.SQLDBCheck_UIMessage_LinkText, SQLDBCheck_UIMessage_VersionNotDetected_Link, Environment.NewLine + PageStrings.SQLDBCheck_UIMessage_VersionNotDetected_Suffix);
                            md.Show(dh, msgDialog);
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.TraceErr(e.Message);
                    BackButtonEnabled = true;
                    DisableNextButtonDueToSqlCheck = false;
                    DialogViewModel msgDialog = new DialogViewModel(InstallationEnvironment.Container, InstallationEnvironment.Manager.ProductName.MetaInstallerArpName, PageStrings.SQLDBCheck_UIMessage_VersionNotDetected_Prefix, PageStrings.SQLDBCheck_UIMessage_LinkText, SQLDBCheck_UIMessage_VersionNotDetected_Link, Environment.NewLine + PageStrings.SQLDBCheck_UIMessage_VersionNotDetected_Suffix);
                    md.Show(dh, msgDialog);
                }
                try
                {
                    EnvTestHelper.DBVersionResult verResult = EnvTestHelper.IsSqlLocalDBVersionSupported();
                    switch (verResult)
                    {
                        case (EnvTestHelper.DBVersionResult.DBVersionSupported):
                            {
                                BackButtonEnabled = true;
                                break;
                            }
                        case (EnvTestHelper.DBVersionResult.DBVersionNotSupported):
                            {
                                BackButtonEnabled = true;
                                DialogViewModel msgDialog = new DialogViewModel(InstallationEnvironment.Container, InstallationEnvironment.Manager.ProductName.MetaInstallerArpName, PageStrings.SQLLocalDBCheck_UIMessage_LowerVersion, PageStrings.SQLLocalDBCheck_UIMessage_LinkText, SQLLocalDBCheck_UIMessage_Link);
                                md.Show(dh, msgDialog);
                                break;
                            }
                    }
                }
                catch (Exception e)
                {
                    Log.TraceErr(e.Message);
                    BackButtonEnabled = true;
                    DialogViewModel msgDialog = new DialogViewModel(InstallationEnvironment.Container, InstallationEnvironment.Manager.ProductName.MetaInstallerArpName, PageStrings.SQLLocalDBCheck_UIMessage_LowerVersion, PageStrings.SQLLocalDBCheck_UIMessage_LinkText, SQLLocalDBCheck_UIMessage_Link);
                    md.Show(dh, msgDialog);
                }
            }
            UpdateButtonState();
            return base.PageActivate(action);
        }

        /// <summary>
        /// Runs when the user leaves the page in any direction. It records the skip reason and an
        /// "Ignore" result when tests did not complete. It closes the low-memory package event
        /// once, as "cancel" or "ignore" depending on the action, and uploads telemetry if nothing
        /// was uploaded yet and the site is not already upgraded. Navigation passes for Back and
        /// Next, or for any action when the page was skipped, finished or set to ignore failures.
        /// Example: Cancel with unfinished, unignored tests returns Failed.
        /// </summary>
        public override Result PageValidate(WizardOperation action)
        {
            if (Skipped)
            {
                SiteUpgradeController.SetIgnoreReason("Skipped");
                Log.TraceMsg("Selected skip of the preliminary site tests");
            }
            if (!SiteUpgradeController.IsTestCompleted)
            {
                SiteUpgradeController.SetTestResult("Ignore");
                Log.TraceMsg("Site tests were not completed. So Ignoring test result");
            }
            Log.TraceMsg("Required:" + MinimumMemoryRequired.ToString(CultureInfo.InvariantCulture) + ",Actual:" + AvailablePhysicalMemory.ToString(CultureInfo.InvariantCulture));
            if (AvailablePhysicalMemory < MinimumMemoryRequired && !LowMemoryCheckAlreadyPerformed)
            {
                LowMemoryCheckAlreadyPerformed = true;
                if (action == WizardOperation.Cancel)
                {
                    Log.TraceMsg("Canceling the Wizard");
                    var cancelPkgEvent = Session.Controller.NewPkgEvent("HW LowMe", "prechk", PkgEventComponentName);
                    Session.Controller.ClosePkgEvent(cancelPkgEvent, AvailablePhysicalMemory, "cancel", true);
                }
                else
                {
                    Log.TraceMsg("Moving within the Wizard");
                    var moveWithinWizardPkgEvent = Session.Controller.NewPkgEvent("HW LowMe", "prechk", PkgEventComponentName);
                    Session.Controller.ClosePkgEvent(moveWithinWizardPkgEvent, AvailablePhysicalMemory, "ignore", false);
                }
            }

            if (!SiteUpgradeController.IsResultUploaded && EnvTestHelper.GetSiteUpgradeStatus() != SiteUpgradeStatus.AlreadyUpgraded)
            {
                // Telemetry is built from scratch here (init, site id, controller version, finish)
                // because no completed run has uploaded it.
                SiteUpgradeController.Init();
                SiteUpgradeController.SetSiteGuid(EnvTestHelper.GetSiteId());
                SiteUpgradeController.SetControllerVersion(EnvTestHelper.GetControllerSrcVersion());
                SiteUpgradeController.Finish();
                SiteUpgradeController.UploadSiteUpgradeTelemetry();
            }

            if (Skipped || AllTestsDone || IgnoreSiteTestFailure || action == WizardOperation.Back || action == WizardOperation.Next)
            {
                return base.PageValidate(action);
            }
            else
            {
                return Result.Failed;
            }
        }

        /// <summary>
        /// Raising Canceled lets the cancel predicate stop a running test pass. A memory shortfall
        /// is recorded as a "cancel" package event here without consulting
        /// LowMemoryCheckAlreadyPerformed. The loop pumps messages until the completion handler
        /// clears TestsInProgress, so base cancellation runs only after the worker has finished.
        /// </summary>
        public override bool WizardCanceled()
        {
            Canceled = true;
            Log.TraceMsg("Wizard Canceled");
            if (AvailablePhysicalMemory < MinimumMemoryRequired)
            {
                Log.TraceMsg("Required:" + MinimumMemoryRequired.ToString(CultureInfo.InvariantCulture) + ",Actual:" + AvailablePhysicalMemory.ToString(CultureInfo.InvariantCulture));
                var cancelPkgEvent = Session.Controller.NewPkgEvent("HW LowMe", "prechk", PkgEventComponentName);
                Session.Controller.ClosePkgEvent(cancelPkgEvent, AvailablePhysicalMemory, "cancel", true);
            }
            while (TestsInProgress)
            {
                Application.DoEvents();
            }

            TestsInProgress = false;
            return base.WizardCanceled();
        }
    }
}

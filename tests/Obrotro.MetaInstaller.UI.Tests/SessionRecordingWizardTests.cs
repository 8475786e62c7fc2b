/*
 * Drives the Session Recording wizard's view models from Machine.StartWizard and checks three
 * things: what each page writes into InstallationEnvironment.UserPrefs, when its Next button turns
 * on, and what reaches the msiexec command line recorded in Machine.MsiexecLog. Some tests step
 * page by page with Next and assert the page type after each step, while others jump with NextTo
 * straight to the page under test. Connection tests point a page at a local Listener's port and
 * wait through the Test helper before reading the result. Option finds a feature checkbox by its
 * localized title.
 */
namespace Obrotro.MetaInstaller.UI.Tests
{
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using Obrotro.MetaInstaller.SRComponents.ComponentGroups;
    using Obrotro.MetaInstaller.UI.Controls;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.SR.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Xunit;

    public class SessionRecordingWizardTests
    {
        /// <summary>
        /// No value is cached here: each access reads whatever InstallationEnvironment.UserPrefs
        /// holds at that moment, so asserts see the preferences of the wizard the test last
        /// started.
        /// </summary>
        private static InstallerUserPrefs Prefs
        {
            get { return InstallationEnvironment.UserPrefs; }
        }

        [Fact]
        public void WalksFromTheEulaToTheFinishPageInstallingThePolicyConsoleAndTheAgentThroughMsiexec()
        {
            // The second argument is the comma-separated list of preselected components, so both
            // the recording server and the agent start selected.
            var wizard = Machine.StartWizard(ProductName.SR, "SRSERVER,SRAGENT");
            // Next stays on the EULA until it is accepted (see SharedPagesTests), so Accept is set
            // before the first step.
            Assert.IsType<EulaPageViewModel>(wizard.CurrentPage).Accept = true;
            wizard.Next();
            Assert.IsType<SRComponentPageViewModel>(wizard.CurrentPage);
            wizard.Next();
            var features = Assert.IsType<SRFeaturesPageViewModel>(wizard.CurrentPage);
            // With the recording server feature off, the log below must name the policy console
            // package and not Broker64.msi.
            Option(features, PageStrings.SRFeaturePage_InstallServerServer).IsSelected = false;
            wizard.Next();
            var agent = Assert.IsType<SRAgentConfigPageViewModel>(wizard.CurrentPage);
            // The agent page keeps Next off until a server address is given, and that address
            // comes back on the command line as SESSIONRECORDINGSERVER.
            agent.CurrentSRServerAddress.Address = "srserver.example";
            wizard.Next();
            Assert.IsType<SummaryPageViewModel>(wizard.CurrentPage);
            // NextTo goes past the summary, through the install, to the finish page, so the
            // msiexec log is read only after the install has run.
            wizard.NextTo<FinishedPageViewModel>();

            var msiexec = File.ReadAllText(Machine.MsiexecLog);
            Assert.Contains("PolicyConsole64.msi", msiexec);
            Assert.DoesNotContain("Broker64.msi", msiexec);
            Assert.Contains("SESSIONRECORDINGSERVER=srserver.example", msiexec);
            // Besides the command line, the agent component group itself must report Installed.
            Assert.Equal(InstallState.Installed, InstallationEnvironment.Manager.ComponentGroups.OfType<SRAgentComponentGroup>().Single().InstallationStatus(true));
        }

        [Fact]
        public void FeatureSelectionReachesUserPrefsAndNothingSelectedKeepsNextOff()
        {
            // Each checkbox setter writes through to UserPrefs, so the asserts read Prefs directly
            // with no Next in between.
            var features = Machine.StartWizard(ProductName.SR, "SRSERVER").NextTo<SRFeaturesPageViewModel>();
            var server = Option(features, PageStrings.SRFeaturePage_InstallServerServer);
            var console = Option(features, PageStrings.SRFeaturePage_InstallServerPolicyConsole);

            // Clearing the server option also clears the logging and database preferences, and the
            // console alone is enough to keep Next on.
            server.IsSelected = false;
            Assert.True(Prefs.InstallSRPolicyConsole);
            Assert.False(Prefs.InstallSRServer || Prefs.InstallSRLogging || Prefs.InstallSRDatabase);
            Assert.True(features.NextButtonEnabled);

            // With both server and console cleared nothing is selected, so Next goes off.
            console.IsSelected = false;
            Assert.False(features.NextButtonEnabled);

            // Selecting the server again turns the database preference back on with it.
            server.IsSelected = true;
            Assert.True(Prefs.InstallSRServer && Prefs.InstallSRDatabase);
            Assert.True(features.NextButtonEnabled);
        }

        [Theory]
        [InlineData("SessionRecording_2", true)]
        [InlineData("Session-Recording", false)]
        public void DatabaseNamesTakeOnlyLettersDigitsAndUnderscores(string name, bool valid)
        {
            // ValidateDatabaseName is static, so it is checked without starting a wizard; the
            // hyphen is what makes the second case fail.
            Assert.Equal(valid, SRDatabaseAndServerConfigPageViewModel.ValidateDatabaseName(name));
        }

        [Fact]
        public void SqlPasswordIsStoredEncryptedAsTypedAndReadBack()
        {
            var page = Machine.StartWizard(ProductName.SR, "SRSERVER").NextTo<SRDatabaseAndServerConfigPageViewModel>();
            page.EnableSQLServerAuthentication = true;
            page.CurrentSRSQLUserName.Address = "sa";
            // SQLPasswordChanged is a static handler that takes the typed text and a SecureString;
            // NetworkCredential builds the SecureString from the plain string.
            SRDatabaseAndServerConfigPageViewModel.SQLPasswordChanged("Secret-1", new NetworkCredential(string.Empty, "Secret-1").SecurePassword);

            Assert.Equal("sa", Prefs.SRSQLUserName);
            // The stored preference is not the typed text, but CoreUtilities.Decrypt turns it back
            // into that text, and the page's SRSQLPassword gives the plain value.
            Assert.NotEqual("Secret-1", Prefs.SRSQLPassword);
            Assert.Equal("Secret-1", CoreUtilities.Decrypt(Prefs.SRSQLPassword));
            Assert.Equal("Secret-1", page.SRSQLPassword);
        }

        [Fact]
        public void DatabaseTestAgainstAnInstanceThatIsNoSqlServerFailsAndKeepsNextOff()
        {
            var page = Machine.StartWizard(ProductName.SR, "SRSERVER").NextTo<SRDatabaseAndServerConfigPageViewModel>();
            // A Listener built with null gives a local port that takes the connection but is no
            // SQL Server.
            using (var listener = new Listener(null))
            {
                page.CurrentSRInstanceName.Address = "127.0.0.1," + listener.Port;
                // Setting the field writes the instance name straight into the preferences.
                Assert.Equal(Prefs.SRDatabaseInstanceName, page.CurrentSRInstanceName.Address);
                // Test is awaited inside the using block, so the listener is still open while the
                // database test connects.
                Test(page.TestCommand, page.CurrentSRInstanceName);
            }

            // A failed test leaves TestSuccess false with an error message, and Next stays off
            // because the instance did not pass.
            Assert.False(page.CurrentSRInstanceName.TestSuccess);
            Assert.False(string.IsNullOrEmpty(page.CurrentSRInstanceName.ErrorMessage));
            Assert.False(page.NextButtonEnabled);
        }

        [Fact]
        public void LoggingPageFollowsTheLoggingFeatureAndWritesItsDatabaseAndOptions()
        {
            var wizard = Machine.StartWizard(ProductName.SR, "SRSERVER");
            var features = wizard.NextTo<SRFeaturesPageViewModel>();
            // Page fetches a page without navigating, so the logging page can be watched while the
            // features page changes.
            var logging = wizard.Page<SRLoggingConfigPageViewModel>();
            // The logging page's Enabled follows the logging feature checkbox in both directions.
            Option(features, PageStrings.SRFeaturePage_InstallServerLogging).IsSelected = false;
            Assert.False(logging.Enabled);
            Option(features, PageStrings.SRFeaturePage_InstallServerLogging).IsSelected = true;
            Assert.True(logging.Enabled);

            // The preference is set first so the assert below shows the logging page taking the
            // instance from the database page's field, not from this earlier value.
            Prefs.SRDatabaseInstanceName = "sql01\\SR";
            wizard.Page<SRDatabaseAndServerConfigPageViewModel>().CurrentSRInstanceName.Address = "sql02\\SR";
            Assert.Equal("sql02\\SR", logging.CurrentSRInstanceName.Address);
            logging.CurrentSRLoggingDatabaseName.Address = "SessionRecordingLogging";
            Assert.Equal("SessionRecordingLogging", Prefs.SRLoggingDatabaseName);
            // Naming the logging database alone leaves Next off; no test has passed for it yet.
            Assert.False(logging.NextButtonEnabled);

            var enable = logging.ListOfLoggingOptions.Single(option => option.Title == PageStrings.SRLoggingConfigPage_Checkbox_EnableLogging);
            var forced = logging.ListOfLoggingOptions.Single(option => option.Title == PageStrings.SRLoggingConfigPage_Checkbox_EnableForcedLogging);
            enable.IsSelected = true;
            forced.IsSelected = true;
            Assert.True(Prefs.EnableSRLogging && Prefs.EnableForcedSRLogging);
            // Clearing the main logging option also clears the forced-logging preference and
            // disables the forced checkbox.
            enable.IsSelected = false;
            Assert.False(Prefs.EnableSRLogging || Prefs.EnableForcedSRLogging || forced.Enabled);
        }

        [Fact]
        public void LoggingDatabaseTestWithASqlLoginAgainstAnInstanceThatIsNoSqlServerFailsAndKeepsNextOff()
        {
            var wizard = Machine.StartWizard(ProductName.SR, "SRSERVER");
            var database = wizard.NextTo<SRDatabaseAndServerConfigPageViewModel>();
            // The SQL login and password are entered on the database page only; the logging page's
            // test then runs against the instance set there.
            database.EnableSQLServerAuthentication = true;
            database.CurrentSRSQLUserName.Address = "sa";
            SRDatabaseAndServerConfigPageViewModel.SQLPasswordChanged("Secret-1", new NetworkCredential(string.Empty, "Secret-1").SecurePassword);
            var logging = wizard.Page<SRLoggingConfigPageViewModel>();
            logging.CurrentSRLoggingDatabaseName.Address = "SessionRecordingLogging";
            using (var listener = new Listener(null))
            {
                // The instance is changed on the database page after the logging page was fetched,
                // and the logging test still targets it because the logging page follows that
                // field.
                database.CurrentSRInstanceName.Address = "127.0.0.1," + listener.Port;
                Test(logging.TestCommand, logging.CurrentSRLoggingDatabaseName);
            }

            Assert.False(logging.CurrentSRLoggingDatabaseName.TestSuccess);
            Assert.False(logging.NextButtonEnabled);
        }

        [Fact]
        public void AgentServerProtocolAndPortReachUserPrefs()
        {
            var agent = Machine.StartWizard(ProductName.SR, "SRAGENT").NextTo<SRAgentConfigPageViewModel>();
            // Next is off until both a server address and a port are given.
            Assert.False(agent.NextButtonEnabled);

            // Choosing HTTP fills in port 80 as the default.
            agent.ProtocolType = agent.ComboOptions.Single(option => option.TypeOfProtocol == SRAgentProtocolType.Http);
            Assert.Equal("80", agent.CurrentSRAgentPort.Address);
            agent.CurrentSRServerAddress.Address = "srserver.example";
            agent.CurrentSRAgentPort.Address = "8080";

            Assert.Equal("srserver.example", Prefs.SRServerNameForAgent);
            // The protocol is stored under its upper-case name.
            Assert.Equal("HTTP", Prefs.SRProtocolForAgent);
            Assert.Equal("8080", Prefs.SRPortForAgent);
            Assert.True(agent.NextButtonEnabled);

            // A port of only whitespace counts as empty and turns Next off again.
            agent.CurrentSRAgentPort.Address = " ";
            Assert.False(agent.NextButtonEnabled);
        }

        [Theory]
        [InlineData("404 Not Found", true)]
        [InlineData("503 Service Unavailable", false)]
        public void AgentTestCountsAServerAnsweringWithAtMost500AsReachable(string status, bool reachable)
        {
            // Any HTTP answer counts as reachable up to the boundary the name gives, so a 404
            // passes and a 503 fails.
            var agent = Machine.StartWizard(ProductName.SR, "SRAGENT").NextTo<SRAgentConfigPageViewModel>();
            agent.ProtocolType = agent.ComboOptions.Single(option => option.TypeOfProtocol == SRAgentProtocolType.Http);
            // Here the listener answers with the case's status line.
            using (var listener = new Listener(status))
            {
                agent.CurrentSRServerAddress.Address = "127.0.0.1";
                agent.CurrentSRAgentPort.Address = listener.Port.ToString(CultureInfo.InvariantCulture);
                Test(agent.TestCommand, agent.CurrentSRServerAddress);
            }

            Assert.Equal(reachable, agent.CurrentSRServerAddress.TestSuccess == true);
            // A reachable server leaves no error message; an unreachable one leaves the
            // server-unreachable resource text.
            Assert.Equal(reachable ? null : Obrotro.MetaInstaller.Properties.Resources.TestSRServerErrorServerUnreachable, agent.CurrentSRServerAddress.ErrorMessage);
        }

        private static OptionViewModel Option(FeaturesPageViewModel page, string title)
        {
            // Single fails when no option or more than one option has the title, so a renamed or
            // duplicated checkbox shows up here.
            return page.ListOfOptions.Single(option => option.Title == title);
        }

        /// <summary>
        /// Runs a page's Test command on <paramref name="address"/> and waits (bounded) for its background test to end.
        /// </summary>
        private static void Test(System.Windows.Input.ICommand command, AddressViewModel address)
        {
            // Asserting CanExecute first makes a command that cannot run for this address fail
            // here, not in a later assert.
            Assert.True(command.CanExecute(address));
            command.Execute(address);
            // Execute returns while the test still runs, so reading TestSuccess before Testing
            // turns false would see an unfinished result.
            Machine.Until(() => !address.Testing);
        }
    }
}

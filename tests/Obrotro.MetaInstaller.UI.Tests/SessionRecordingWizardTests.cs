namespace Obrotro.MetaInstaller.UI.Tests
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Security;
    using System.Text;
    using System.Threading;
    using Obrotro.MetaInstaller.SRComponents.ComponentGroups;
    using Obrotro.MetaInstaller.UI.Controls;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.SR.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.WizardFramework;
    using Xunit;

    public class SessionRecordingWizardTests
    {
        private static InstallerUserPrefs Prefs
        {
            get { return InstallationEnvironment.UserPrefs; }
        }

        [Fact]
        public void WalksFromTheEulaToTheFinishPageInstallingThePolicyConsoleAndTheAgentThroughMsiexec()
        {
            var wizard = Machine.StartWizard(ProductName.SR, "SRSERVER,SRAGENT");
            Assert.IsType<SRMainWindowViewModel>(wizard);

            Assert.IsType<EulaPageViewModel>(wizard.CurrentPage).Accept = true;
            wizard.Next();
            Assert.IsType<SRComponentPageViewModel>(wizard.CurrentPage);
            wizard.Next();
            var features = Assert.IsType<SRFeaturesPageViewModel>(wizard.CurrentPage);
            Option(features, PageStrings.SRFeaturePage_InstallServerServer).IsSelected = false;
            wizard.Next();
            var agent = Assert.IsType<SRAgentConfigPageViewModel>(wizard.CurrentPage);
            agent.CurrentSRServerAddress.Address = "srserver.example";
            wizard.Next();
            Assert.IsType<SummaryPageViewModel>(wizard.CurrentPage);
            wizard.Next();

            var finished = wizard.Page<FinishedPageViewModel>();
            for (var i = 0; i < 200 && wizard.CurrentPage != finished; i++)
            {
                Thread.Sleep(50);
            }

            Assert.Same(finished, wizard.CurrentPage);
            var msiexec = File.ReadAllText(Machine.MsiexecLog);
            Assert.Contains("PolicyConsole64.msi", msiexec);
            Assert.DoesNotContain("Broker64.msi", msiexec);
            Assert.Contains("SESSIONRECORDINGSERVER=srserver.example", msiexec);
            Assert.Equal(InstallState.Installed, InstallationEnvironment.Manager.ComponentGroups.OfType<SRAgentComponentGroup>().Single().InstallationStatus(true));
        }

        [Fact]
        public void FeatureSelectionReachesUserPrefsAndNothingSelectedKeepsNextOff()
        {
            var features = StartAt<SRFeaturesPageViewModel>("SRSERVER");
            var server = Option(features, PageStrings.SRFeaturePage_InstallServerServer);
            var console = Option(features, PageStrings.SRFeaturePage_InstallServerPolicyConsole);

            server.IsSelected = false;
            Assert.True(Prefs.InstallSRPolicyConsole);
            Assert.False(Prefs.InstallSRServer || Prefs.InstallSRLogging || Prefs.InstallSRDatabase);
            Assert.True(features.NextButtonEnabled);

            console.IsSelected = false;
            Assert.False(features.NextButtonEnabled);

            server.IsSelected = true;
            Assert.True(Prefs.InstallSRServer && Prefs.InstallSRDatabase);
            Assert.True(features.NextButtonEnabled);
        }

        [Theory]
        [InlineData("SessionRecording_2", true)]
        [InlineData("Session-Recording", false)]
        [InlineData("Session Recording", false)]
        [InlineData("-", false)]
        public void DatabaseNamesTakeOnlyLettersDigitsAndUnderscores(string name, bool valid)
        {
            Assert.Equal(valid, SRDatabaseAndServerConfigPageViewModel.ValidateDatabaseName(name));
        }

        [Fact]
        public void SqlPasswordIsStoredEncryptedAsTypedAndReadBack()
        {
            var page = StartAt<SRDatabaseAndServerConfigPageViewModel>("SRSERVER");
            page.EnableSQLServerAuthentication = true;
            page.CurrentSRSQLUserName.Address = "sa";
            SRDatabaseAndServerConfigPageViewModel.SQLPasswordChanged("Secret-1", Secure("Secret-1"));

            Assert.Equal("sa", Prefs.SRSQLUserName);
            Assert.NotEqual("Secret-1", Prefs.SRSQLPassword);
            Assert.Equal("Secret-1", CoreUtilities.Decrypt(Prefs.SRSQLPassword));
            Assert.Equal("Secret-1", page.SRSQLPassword);
        }

        [Fact]
        public void DatabaseTestAgainstAnInstanceThatIsNoSqlServerFailsAndKeepsNextOff()
        {
            var page = StartAt<SRDatabaseAndServerConfigPageViewModel>("SRSERVER");
            using (var listener = new Listener(null))
            {
                page.CurrentSRInstanceName.Address = "127.0.0.1," + listener.Port;
                Assert.Equal(Prefs.SRDatabaseInstanceName, page.CurrentSRInstanceName.Address);
                Test(page.TestCommand, page.CurrentSRInstanceName);
            }

            Assert.False(page.CurrentSRInstanceName.TestSuccess);
            Assert.False(string.IsNullOrEmpty(page.CurrentSRInstanceName.ErrorMessage));
            Assert.False(page.NextButtonEnabled);
        }

        [Fact]
        public void AgentServerProtocolAndPortReachUserPrefs()
        {
            var agent = StartAt<SRAgentConfigPageViewModel>("SRAGENT");
            Assert.False(agent.NextButtonEnabled);

            agent.ProtocolType = agent.ComboOptions.Single(option => option.TypeOfProtocol == SRAgentProtocolType.Http);
            Assert.Equal("80", agent.CurrentSRAgentPort.Address);
            agent.CurrentSRServerAddress.Address = "srserver.example";
            agent.CurrentSRAgentPort.Address = "8080";

            Assert.Equal("srserver.example", Prefs.SRServerNameForAgent);
            Assert.Equal("HTTP", Prefs.SRProtocolForAgent);
            Assert.Equal("8080", Prefs.SRPortForAgent);
            Assert.True(agent.NextButtonEnabled);

            agent.CurrentSRAgentPort.Address = " ";
            Assert.False(agent.NextButtonEnabled);
        }

        [Theory]
        [InlineData("404 Not Found", true)]
        [InlineData("503 Service Unavailable", false)]
        public void AgentTestCountsAServerAnsweringWithAtMost500AsReachable(string status, bool reachable)
        {
            var agent = StartAt<SRAgentConfigPageViewModel>("SRAGENT");
            agent.ProtocolType = agent.ComboOptions.Single(option => option.TypeOfProtocol == SRAgentProtocolType.Http);
            using (var listener = new Listener("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"))
            {
                agent.CurrentSRServerAddress.Address = "127.0.0.1";
                agent.CurrentSRAgentPort.Address = listener.Port.ToString(CultureInfo.InvariantCulture);
                Test(agent.TestCommand, agent.CurrentSRServerAddress);
            }

            Assert.Equal(reachable, agent.CurrentSRServerAddress.TestSuccess == true);
            Assert.Equal(reachable ? null : Obrotro.MetaInstaller.Properties.Resources.TestSRServerErrorServerUnreachable, agent.CurrentSRServerAddress.ErrorMessage);
        }

        private static T StartAt<T>(string components) where T : WizardPage
        {
            var wizard = Machine.StartWizard(ProductName.SR, components);
            ((EulaPageViewModel)wizard.CurrentPage).Accept = true;
            for (var i = 0; i < 5 && !(wizard.CurrentPage is T); i++)
            {
                wizard.Next();
            }

            return Assert.IsType<T>(wizard.CurrentPage);
        }

        private static OptionViewModel Option(FeaturesPageViewModel page, string title)
        {
            return page.ListOfOptions.Single(option => option.Title == title);
        }

        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text)
            {
                secure.AppendChar(c);
            }

            return secure;
        }

        /// <summary>
        /// Runs a page's Test command on <paramref name="address"/> and waits (bounded) for its background test to end.
        /// </summary>
        private static void Test(System.Windows.Input.ICommand command, AddressViewModel address)
        {
            Assert.True(command.CanExecute(address));
            command.Execute(address);
            for (var i = 0; i < 600 && address.Testing; i++)
            {
                Thread.Sleep(50);
            }

            Assert.False(address.Testing);
        }

        /// <summary>
        /// A listener on 127.0.0.1 that reads each request and sends its answer (or nothing) before closing the connection.
        /// </summary>
        private sealed class Listener : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Thread _thread;

            public Listener(string answer)
            {
                _listener.Start();
                _thread = new Thread(() => Serve(answer)) { IsBackground = true };
                _thread.Start();
            }

            public int Port
            {
                get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
            }

            public void Dispose()
            {
                _listener.Stop();
            }

            private void Serve(string answer)
            {
                try
                {
                    while (true)
                    {
                        using (var client = _listener.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            if (answer == null)
                            {
                                continue;
                            }

                            var request = new StringBuilder();
                            var buffer = new byte[1024];
                            while (!request.ToString().Contains("\r\n\r\n"))
                            {
                                var read = stream.Read(buffer, 0, buffer.Length);
                                if (read == 0)
                                {
                                    break;
                                }

                                request.Append(Encoding.ASCII.GetString(buffer, 0, read));
                            }

                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }
}

namespace Obrotro.MetaInstaller.UI.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading;
    using Microsoft.Practices.Unity;
    using Microsoft.Win32;
    using Obrotro.MetaInstaller.Components;
    using Obrotro.MetaInstaller.Exceptions;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.WizardFramework;
    using Xunit;

    /// <summary>
    /// The pages every wizard shares (EULA, components, firewall, summary, progress, CEIP, finish), through the
    /// Print Server and User Credential wizards as the start creates them.
    /// </summary>
    public class SharedPagesTests
    {
        public const string UserCredential = "USERCREDENTIALSERVICE";

        [Fact]
        public void EulaLetsTheUserGoOnOnlyWhileAccepted()
        {
            var wizard = Machine.StartWizard(ProductName.UserCredential, UserCredential);
            var eula = Assert.IsType<EulaPageViewModel>(wizard.CurrentPage);
            Assert.True(eula.Reject);
            wizard.Next();
            Assert.Same(eula, wizard.CurrentPage);

            eula.Accept = true;
            Assert.True(eula.NextButtonEnabled);
            eula.Reject = true;
            Assert.False(eula.Accept);
            Assert.False(eula.NextButtonEnabled);

            eula.Accept = true;
            wizard.Next();
            Assert.IsType<ComponentPageViewModel>(wizard.CurrentPage);
        }

        [Fact]
        public void ComponentsWithNothingSelectedKeepNextOff()
        {
            var components = (ComponentPageViewModel)Open(ProductName.UserCredential, UserCredential, 1).CurrentPage;
            var group = components.AvailableComponentGroups.Single();
            group.IsSelected = false;
            Assert.False(components.NextButtonEnabled);
            Assert.False(components.SelectAll);

            components.SelectAll = true;
            Assert.True(group.IsSelected);
            Assert.True(components.NextButtonEnabled);
        }

        [Fact]
        public void InstallFolderInsideTheUsersDirectoryIsReportedAndNotTaken()
        {
            var components = (ComponentPageViewModel)Open(ProductName.UserCredential, UserCredential, 1).CurrentPage;
            var folder = components.InstallPath;
            Assert.True(components.CanChangeInstallPath);

            components.InstallPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Assert.Equal(folder, components.InstallPath);
            var notInUsers = PageStrings.ComponentPage_NotInUsersDirectory.Split('{')[0];
            Assert.Contains(Machine.User.Messages, message => message.StartsWith(notInUsers, StringComparison.Ordinal));
        }

        [Theory]
        [InlineData(ProductName.UserCredential, UserCredential, true, "CONFIGURE_FIREWALL=1")]
        [InlineData(ProductName.UserCredential, UserCredential, false, "CONFIGURE_FIREWALL=0")]
        [InlineData(ProductName.PrintServer, "UPSSERVER", false, "CONFIGURE_FIREWALL=0")]
        public void FirewallChoiceReachesThePackage(ProductName product, string components, bool automatic, string property)
        {
            var wizard = Open(product, components, 2);
            var firewall = Assert.IsType<FirewallPageViewModel>(wizard.CurrentPage);
            Assert.True(firewall.Automatic);

            firewall.Manual = !automatic;
            Assert.Equal(automatic, firewall.Automatic);
            wizard.Next();
            Assert.Equal(InstallResult.Success, Install(wizard).Result);
            Assert.Contains(property, File.ReadAllText(Machine.MsiexecLog));
        }

        [Fact]
        public void AutomaticFirewallIsRefusedWhileWindowsFirewallIsOff()
        {
            var wizard = Machine.StartWizard(ProductName.UserCredential, UserCredential);
            InstallationEnvironment.Container.RegisterInstance<ServiceManager>(new Services(ServiceControllerStatus.Stopped));
            var firewall = (FirewallPageViewModel)Open(wizard, 2).CurrentPage;

            Assert.False(firewall.WindowsFirewallEnabled);
            Assert.True(firewall.Manual);
            Assert.Equal(PageStrings.FirewallPage_Automatic_Disabled, firewall.FirewallAutomaticDescription);
            Assert.Throws<MetaInstallerException>(() => firewall.Automatic = true);
        }

        [Fact]
        public void SummaryStopsThePrintServerInstallWhileTheSpoolerIsNotRunning()
        {
            var wizard = Machine.StartWizard(ProductName.PrintServer, "UPSSERVER");
            InstallationEnvironment.Container.RegisterInstance<ServiceManager>(new Services(ServiceControllerStatus.Stopped));
            var summary = Assert.IsType<SummaryPageViewModel>(Open(wizard, 3).CurrentPage);

            wizard.Next();
            Assert.Same(summary, wizard.CurrentPage);
            Assert.False(summary.NextButtonEnabled);
            Assert.Equal(PageStrings.ComponentPage_SpoolerNotRunning, Machine.User.Messages.Single());
            Assert.False(File.Exists(Machine.MsiexecLog));
        }

        [Fact]
        public void FailedInstallEndsOnTheFinishPageShowingWhyAndOpeningTheLog()
        {
            Environment.SetEnvironmentVariable("MSIEXEC_STANDIN_EXITCODE", "1603");
            try
            {
                var finished = Install(Open(ProductName.PrintServer, "UPSSERVER", 3));
                Assert.Equal(InstallResult.Failure, finished.Result);
                Assert.Equal(FinishedState.Failed, finished.State);
                Assert.True(Until(() => finished.OpenLog));
                Assert.True(finished.CompoGroupsFailed);
                Assert.Contains(typeof(FinishedPageViewModel).Namespace + ".ExceptionViewModel", Machine.User.Messages);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MSIEXEC_STANDIN_EXITCODE", null);
            }
        }

        [Fact]
        public void ProgressStoresTheWizardStateThatAResumedWizardStartsFrom()
        {
            var wizard = Open(ProductName.UserCredential, UserCredential, 3);
            Install(wizard);
            var state = InstallationEnvironment.UserPrefs.Metadata.OfType<WizardState>().Single();
            Assert.Equal(wizard.Pages.Select(page => page.GetType().AssemblyQualifiedName), state.Pages);

            InstallationEnvironment.UserPrefs.InstallationResuming = true;
            var resumed = MetaInstallerApplication.MainApplication.CreateWizardViewModel();
            resumed.ExitAction = result => { };
            resumed.Initialize();

            // The pages before the progress page are off while resuming: the install runs again from the progress page.
            var finished = resumed.Page<FinishedPageViewModel>();
            Assert.True(Until(() => finished.State == FinishedState.Complete));
            Assert.Equal(2, InstallationEnvironment.UserPrefs.Metadata.OfType<WizardState>().Count());
        }

        [Fact]
        public void CeipOptOutTurnsCallHomeUploadsOff()
        {
            // The Server wizard builds the CEIP page; it is shown after an install where the Telemetry service runs.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Obrotro\Telemetry", false);
            var wizard = Machine.StartWizard(ProductName.Server, "CONTROLLER");
            InstallationEnvironment.Container.RegisterInstance<ServiceManager>(new Services(ServiceControllerStatus.Running, TelemetryServiceComponent.ServiceName));
            var ceip = wizard.Page<CeipPageViewModel>();
            ceip.BaseDataModel.Result = InstallResult.Success;
            ceip.PageActivate(WizardOperation.Next);
            Assert.False(ceip.ServiceStopped);

            ceip.CollectInfoChecked = true;
            Machine.User.Answer = false;
            ceip.CredentialsCommand.Execute(null);
            Assert.Contains(typeof(CeipPageViewModel).Namespace + ".CredentialsViewModel", Machine.User.Messages);
            Assert.False(ceip.NextButtonEnabled);

            ceip.CollectInfoChecked = false;
            Assert.True(ceip.NextButtonEnabled);
            Assert.Equal(Result.Success, ceip.PageValidate(WizardOperation.Next));
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\Telemetry"))
            {
                Assert.Equal(0, key.GetValue("PeriodicUploadEnabled"));
            }
        }

        /// <summary>
        /// Starts the wizard, accepts the EULA and presses Next <paramref name="pages"/> times.
        /// </summary>
        internal static MainWindowViewModel Open(ProductName product, string components, int pages)
        {
            return Open(Machine.StartWizard(product, components), pages);
        }

        internal static MainWindowViewModel Open(MainWindowViewModel wizard, int pages)
        {
            ((EulaPageViewModel)wizard.CurrentPage).Accept = true;
            for (var i = 0; i < pages; i++)
            {
                wizard.Next();
            }

            return wizard;
        }

        /// <summary>
        /// Presses Next on the summary page and waits for the install to end on the finish page.
        /// </summary>
        internal static FinishedPageViewModel Install(MainWindowViewModel wizard)
        {
            Assert.IsType<SummaryPageViewModel>(wizard.CurrentPage);
            wizard.Next();
            var finished = wizard.Page<FinishedPageViewModel>();
            Assert.True(Until(() => wizard.CurrentPage == finished && finished.State != FinishedState.NotStarted));
            return finished;
        }

        /// <summary>
        /// Waits up to 10 s for <paramref name="condition"/> (pages work on background threads).
        /// </summary>
        internal static bool Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }

            return condition();
        }

        /// <summary>
        /// A service manager where every service is in one state and only the named services are found.
        /// </summary>
        private sealed class Services : ServiceManager
        {
            private readonly ServiceControllerStatus _status;
            private readonly string[] _existing;

            public Services(ServiceControllerStatus status, params string[] existing)
            {
                _status = status;
                _existing = existing;
            }

            public override bool Exists(string serviceName)
            {
                return _existing.Contains(serviceName);
            }

            public override ServiceControllerStatus Status(string serviceName)
            {
                return _status;
            }

            public override ServiceStartMode StartType(string serviceName)
            {
                return ServiceStartMode.Automatic;
            }
        }
    }
}

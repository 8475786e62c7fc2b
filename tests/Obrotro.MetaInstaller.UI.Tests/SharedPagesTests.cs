/*
 * Checks the pages the wizards share through their view models, plus the CEIP page taken from the
 * Server wizard, following navigation, the msiexec command line and how pages react to the
 * machine's state. Service states are changed by registering a Services instance as the
 * ServiceManager in InstallationEnvironment.Container after the wizard starts and before the page
 * under test is reached. Machine.User collects the messages the wizard shows and supplies the
 * answer to its questions. The restart test relies on the WizardState entries kept in
 * UserPrefs.Metadata and on the RunOnce value written by SaveForRestart.
 */
namespace Obrotro.MetaInstaller.UI.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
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
    /// Print Server and User Credential wizards (made of nothing else) as the start creates them.
    /// </summary>
    public class SharedPagesTests
    {
        /// <summary>
        /// The command-line name of the User Credential wizard's only component group.
        /// </summary>
        private const string UserCredential = "USERCREDENTIALSERVICE";

        /// <summary>
        /// The firewall choice reaches msiexec as CONFIGURE_FIREWALL: 1 when left automatic, 0
        /// after switching to manual.
        /// </summary>
        [Theory]
        [InlineData(ProductName.PrintServer, "UPSSERVER", false, "CONFIGURE_FIREWALL=0")]
        [InlineData(ProductName.UserCredential, UserCredential, true, "CONFIGURE_FIREWALL=1")]
        public void WalksFromTheEulaToTheFinishPageInstallingWithTheFolderAndFirewallChoice(ProductName product, string components, bool automatic, string firewallProperty)
        {
            var wizard = Machine.StartWizard(product, components);
            Assert.IsType<EulaPageViewModel>(wizard.CurrentPage).Accept = true;
            wizard.Next();
            var page = Assert.IsType<ComponentPageViewModel>(wizard.CurrentPage);
            // The one group preselected from the components argument is kept so its install state
            // can be checked at the end.
            var group = page.AvailableComponentGroups.Single(g => g.IsSelected);

            // Where the page's setter puts the chosen folder (under Mono its read-only check refuses every folder).
            var folder = Path.Combine(Path.GetTempPath(), "Obrotro " + product);
            // The folder name carries the product, so each case installs into its own folder.
            page.BaseDataModel.InstallPath = folder;
            wizard.Next();
            var firewall = Assert.IsType<FirewallPageViewModel>(wizard.CurrentPage);
            // The firewall page opens on Automatic, and Manual is then set to the opposite of the
            // case's choice.
            Assert.True(firewall.Automatic);
            firewall.Manual = !automatic;
            wizard.Next();
            Assert.IsType<SummaryPageViewModel>(wizard.CurrentPage);
            var finished = wizard.NextTo<FinishedPageViewModel>();

            Assert.Equal(InstallResult.Success, finished.Result);
            Assert.Equal(FinishedState.Complete, finished.State);
            var commandLine = File.ReadAllText(Machine.MsiexecLog);
            Assert.Contains(firewallProperty, commandLine);
            Assert.Contains("INSTALLDIR=" + folder, commandLine);
            Assert.Equal(InstallState.Installed, group.ComponentGroup.InstallationStatus());
            // Closing the wizard after a successful install leaves Success as the program's exit
            // result.
            wizard.CloseCommand.Execute(null);
            Assert.Equal(InstallResult.Success, Machine.ExitResult);
        }

        [Fact]
        public void EulaLetsTheUserGoOnOnlyWhileAccepted()
        {
            var wizard = Machine.StartWizard(ProductName.UserCredential, UserCredential);
            var eula = Assert.IsType<EulaPageViewModel>(wizard.CurrentPage);
            // Next before accepting leaves the wizard on the very same EULA page object.
            wizard.Next();
            Assert.Same(eula, wizard.CurrentPage);

            eula.Accept = true;
            Assert.True(eula.NextButtonEnabled);
            // Choosing Reject clears the acceptance, and Next goes off again.
            eula.Reject = true;
            Assert.False(eula.NextButtonEnabled);
        }

        [Fact]
        public void ComponentsWithNothingSelectedKeepNextOff()
        {
            var components = Machine.StartWizard(ProductName.UserCredential, UserCredential).NextTo<ComponentPageViewModel>();
            var group = components.AvailableComponentGroups.Single();
            // Clearing the only group leaves nothing selected, which also clears SelectAll;
            // setting SelectAll then selects the group again.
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
            var components = Machine.StartWizard(ProductName.UserCredential, UserCredential).NextTo<ComponentPageViewModel>();
            // The default folder is kept to show that the refused value is not taken.
            var folder = components.InstallPath;
            Assert.True(components.CanChangeInstallPath);

            // The local application data folder lies inside the user's profile, so it is refused
            // and reported.
            components.InstallPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Assert.Equal(folder, components.InstallPath);
            // The message is formatted with the folder, so only the text before the first
            // placeholder brace is matched.
            var notInUsers = PageStrings.ComponentPage_NotInUsersDirectory.Split('{')[0];
            Assert.Contains(Machine.User.Messages, message => message.StartsWith(notInUsers, StringComparison.Ordinal));
        }

        [Fact]
        public void AutomaticFirewallIsRefusedWhileWindowsFirewallIsOff()
        {
            var wizard = Machine.StartWizard(ProductName.UserCredential, UserCredential);
            // Registering a stopped service state before the firewall page is reached makes
            // Windows Firewall read as off.
            InstallationEnvironment.Container.RegisterInstance<ServiceManager>(new Services(ServiceControllerStatus.Stopped));
            var firewall = wizard.NextTo<FirewallPageViewModel>();

            Assert.False(firewall.WindowsFirewallEnabled);
            Assert.True(firewall.Manual);
            Assert.Equal(PageStrings.FirewallPage_Automatic_Disabled, firewall.FirewallAutomaticDescription);
            // Choosing Automatic while the firewall is off throws rather than being silently
            // ignored.
            Assert.Throws<MetaInstallerException>(() => firewall.Automatic = true);
        }

        [Fact]
        public void SummaryStopsThePrintServerInstallWhileTheSpoolerIsNotRunning()
        {
            var wizard = Machine.StartWizard(ProductName.PrintServer, "UPSSERVER");
            // With the spooler reported stopped, Next on the summary shows one message and goes no
            // further.
            InstallationEnvironment.Container.RegisterInstance<ServiceManager>(new Services(ServiceControllerStatus.Stopped));
            var summary = wizard.NextTo<SummaryPageViewModel>();

            wizard.Next();
            Assert.Same(summary, wizard.CurrentPage);
            Assert.False(summary.NextButtonEnabled);
            Assert.Equal(PageStrings.ComponentPage_SpoolerNotRunning, Machine.User.Messages.Single());
            // No msiexec log file means the install never started.
            Assert.False(File.Exists(Machine.MsiexecLog));
        }

        [Fact]
        public void FailedInstallEndsOnTheFinishPageShowingWhyAndOpeningTheLog()
        {
            var wizard = Machine.StartWizard(ProductName.PrintServer, "UPSSERVER");
            // A non-zero exit code for the msiexec run, set before the install starts, makes the
            // install end as a failure.
            Environment.SetEnvironmentVariable("MSIEXEC_STANDIN_EXITCODE", "1603");
            var finished = wizard.NextTo<FinishedPageViewModel>();

            Assert.Equal(InstallResult.Failure, finished.Result);
            Assert.Equal(FinishedState.Failed, finished.State);
            Assert.True(finished.OpenLog);
            Assert.True(finished.CompoGroupsFailed);
            // The failure's exception view is shown to the user, and Messages records it by its
            // view model's type name.
            Assert.Contains(typeof(FinishedPageViewModel).Namespace + ".ExceptionViewModel", Machine.User.Messages);
        }

        [Fact]
        public void InstallationInterruptedByARestartResumesOnTheProgressPageWithTheUserChoicesAfterIt()
        {
            var wizard = Machine.StartWizard(ProductName.UserCredential, UserCredential);
            wizard.NextTo<FirewallPageViewModel>().Manual = true;
            wizard.NextTo<FinishedPageViewModel>();
            // The finished run recorded the enabled pages, by assembly-qualified type name, as a
            // WizardState in the preferences' metadata.
            var state = InstallationEnvironment.UserPrefs.Metadata.OfType<WizardState>().Single();
            Assert.Equal(wizard.Pages.Where(page => page.Enabled).Select(page => page.GetType().AssemblyQualifiedName), state.Pages);

            // What the restart does before Windows restarts; then the setup starts again, without a command line.
            InstallationEnvironment.UserPrefs.SaveForRestart(InstallationEnvironment.Manager.ActionGroups);
            // SaveForRestart leaves a RunOnce entry so the setup starts again after Windows
            // restarts.
            Assert.NotNull(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", "Obrotro MetaInstaller", null));
            // This start reads the saved preferences back: InstallationResuming is set, and the
            // preselected component comes from the saved file, not a command line.
            Machine.Start(ProductName.UserCredential);
            var prefs = InstallationEnvironment.UserPrefs;
            Assert.True(prefs.InstallationResuming);
            Assert.Equal(UserCredential, prefs.PreselectedComponents.Single().CommandLineName);

            // The pages before the progress page are off: the install runs again from the progress page, with the firewall choice.
            var finished = Machine.CreateWizard().Page<FinishedPageViewModel>();
            // There is no navigation here, because the resumed wizard runs the install by itself,
            // so the test waits on the finish page's state.
            Machine.Until(() => finished.State == FinishedState.Complete);
            Assert.Equal(state.Pages, prefs.Metadata.OfType<WizardState>().Last().Pages);
            // The resumed run adds a second WizardState with the same pages, making two in all.
            Assert.Equal(2, prefs.Metadata.OfType<WizardState>().Count());
            // Manual was chosen before the restart, so the resumed install still passes 0.
            Assert.Contains("CONFIGURE_FIREWALL=0", File.ReadAllText(Machine.MsiexecLog));

            // The file is read once.
            Machine.Start(ProductName.UserCredential);
            // A second start finds nothing left to resume.
            Assert.False(InstallationEnvironment.UserPrefs.InstallationResuming);
        }

        [Fact]
        public void CeipOptOutTurnsCallHomeUploadsOff()
        {
            // The Server wizard builds the CEIP page; it is shown after an install where the Telemetry service runs.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Obrotro\Telemetry", false);
            // The telemetry key was just deleted, with false so a missing key is no error, so the
            // value read at the end comes from this test alone.
            var wizard = Machine.StartWizard(ProductName.Server, "CONTROLLER");
            // A running Telemetry service is registered, so the page does not report the service
            // as stopped.
            InstallationEnvironment.Container.RegisterInstance<ServiceManager>(new Services(ServiceControllerStatus.Running, TelemetryServiceComponent.ServiceName));
            var ceip = wizard.Page<CeipPageViewModel>();
            // PageActivate is called directly with a Success result instead of going through an
            // install.
            ceip.BaseDataModel.Result = InstallResult.Success;
            ceip.PageActivate(WizardOperation.Next);
            Assert.False(ceip.ServiceStopped);

            ceip.CollectInfoChecked = true;
            // A false answer declines the credentials dialog, so opting in leaves Next off.
            Machine.User.Answer = false;
            ceip.CredentialsCommand.Execute(null);
            Assert.Contains(typeof(CeipPageViewModel).Namespace + ".CredentialsViewModel", Machine.User.Messages);
            Assert.False(ceip.NextButtonEnabled);

            ceip.CollectInfoChecked = false;
            Assert.True(ceip.NextButtonEnabled);
            // Validating with collection turned off writes PeriodicUploadEnabled as 0 under the
            // telemetry key.
            Assert.Equal(Result.Success, ceip.PageValidate(WizardOperation.Next));
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\Telemetry"))
            {
                Assert.Equal(0, key.GetValue("PeriodicUploadEnabled"));
            }
        }
    }
}

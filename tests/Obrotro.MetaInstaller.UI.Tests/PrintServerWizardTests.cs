namespace Obrotro.MetaInstaller.UI.Tests
{
    using System.IO;
    using System.Linq;
    using Obrotro.MetaInstaller.PrintServer.ComponentGroups;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.PrintServer.ViewModels;
    using Xunit;

    public class PrintServerWizardTests
    {
        [Fact]
        public void WalksFromTheEulaToTheFinishPageInstallingThroughMsiexec()
        {
            var wizard = Machine.StartWizard(ProductName.PrintServer, "UPSSERVER");
            Assert.IsType<PrintServerMainWindowViewModel>(wizard);

            var eula = Assert.IsType<EulaPageViewModel>(wizard.CurrentPage);
            eula.Accept = true;
            wizard.Next();
            Assert.IsType<ComponentPageViewModel>(wizard.CurrentPage);
            wizard.Next();
            Assert.IsType<FirewallPageViewModel>(wizard.CurrentPage);
            wizard.Next();
            var finished = SharedPagesTests.Install(wizard);

            Assert.Equal(InstallResult.Success, finished.Result);
            Assert.Equal(FinishedState.Complete, finished.State);
            Assert.Contains("/i", File.ReadAllText(Machine.MsiexecLog));
            Assert.Equal(InstallState.Installed, InstallationEnvironment.Manager.ComponentGroups.OfType<PrintServerComponentGroup>().Single().InstallationStatus());
        }
    }
}

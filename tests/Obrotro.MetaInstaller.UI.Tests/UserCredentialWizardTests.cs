namespace Obrotro.MetaInstaller.UI.Tests
{
    using System.IO;
    using System.Linq;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.UserCredential.ViewModels;
    using Obrotro.MetaInstaller.UserCredentialComponents.ComponentGroups;
    using Xunit;

    public class UserCredentialWizardTests
    {
        [Fact]
        public void WalksFromTheEulaToTheFinishPageInstallingThroughMsiexec()
        {
            var wizard = Machine.StartWizard(ProductName.UserCredential, SharedPagesTests.UserCredential);
            Assert.IsType<UserCredentialMainWindowViewModel>(wizard);

            var eula = Assert.IsType<EulaPageViewModel>(wizard.CurrentPage);
            eula.Accept = true;
            wizard.Next();
            var components = Assert.IsType<ComponentPageViewModel>(wizard.CurrentPage);
            Assert.True(components.AvailableComponentGroups.Single().IsSelected);
            wizard.Next();
            Assert.IsType<FirewallPageViewModel>(wizard.CurrentPage);
            wizard.Next();
            var finished = SharedPagesTests.Install(wizard);

            Assert.Equal(InstallResult.Success, finished.Result);
            Assert.Equal(FinishedState.Complete, finished.State);
            Assert.False(finished.Reboot);
            Assert.Contains("/i", File.ReadAllText(Machine.MsiexecLog));
            Assert.Equal(InstallState.Installed, InstallationEnvironment.Manager.ComponentGroups.OfType<UserCredentialComponentGroup>().Single().InstallationStatus());

            wizard.CloseCommand.Execute(null);
            Assert.Equal(InstallResult.Success, Machine.ExitResult);
        }
    }
}

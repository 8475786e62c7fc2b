namespace Obrotro.MetaInstaller.UI.Tests
{
    using System.Linq;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;
    using Obrotro.MetaInstaller.WizardFramework;
    using Xunit;

    /// <summary>
    /// The rules of the wizard framework and data models, through the Server and Print Server wizards as the start creates
    /// them (Next skipping the pages that are off: <see cref="ServerWizardTests"/>).
    /// </summary>
    public class WizardFrameworkTests
    {
        [Fact]
        public void DataModelTurnsControllerNamesIntoAddressesAndWritesEditsBack()
        {
            var page = ControllerPage("ddc1.example.com ddc2.example.com").NextTo<ServerControllerPageViewModel>();
            Assert.Equal(new[] { "ddc1.example.com", "ddc2.example.com" }, page.RegistryBasedAddresses.Select(a => a.Address));
            // Indexes start at 1 and follow the order of the names in the string.
            Assert.Equal(new[] { 1, 2 }, page.RegistryBasedAddresses.Select(a => a.Index));

            page.DeleteCommand.Execute(page.RegistryBasedAddresses[0]);
            // Deleting the first address writes the remaining name back to the preferences, so the
            // page and the stored names stay in step without a separate save.
            Assert.Equal("ddc2.example.com", InstallationEnvironment.UserPrefs.ControllerNames);
        }

        [Fact]
        public void BackGoesToThePreviousPageWhoseStateIsOn()
        {
            // The upgrade and license server pages between the EULA and the components are off on a fresh install.
            var wizard = ControllerPage("ddc1.example.com");
            wizard.NextTo<ServerControllerPageViewModel>();
            wizard.BackCommand.Execute(null);
            Assert.IsType<ComponentPageViewModel>(wizard.CurrentPage);
            // This second Back passes over the upgrade and license server pages, which are off.
            wizard.BackCommand.Execute(null);
            Assert.IsType<EulaPageViewModel>(wizard.CurrentPage);
            // Going back leaves the preferences as they were.
            Assert.Equal("ddc1.example.com", InstallationEnvironment.UserPrefs.ControllerNames);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CancelEndsTheWizardOnlyWhenTheUserConfirms(bool answer)
        {
            var wizard = Machine.StartWizard(ProductName.PrintServer, "UPSSERVER");
            var page = wizard.CurrentPage;
            Machine.User.Answer = answer;
            wizard.CancelCommand.Execute(null);
            Assert.Equal(new[] { WizardFramework.Properties.Resources.CancelDialogText }, Machine.User.Messages);
            // A null result means the wizard has not ended.
            Assert.Equal(answer ? InstallResult.UserCancelled : (InstallResult?)null, Machine.ExitResult);
            // The page stays the same for either answer. The confirmation is shown exactly once.
            Assert.Same(page, wizard.CurrentPage);
        }

        /// <summary>
        /// Starts the Server wizard for Web Studio with <paramref name="controllerNames"/> in the user's preferences
        /// (as a resumed or scripted install has them).
        /// </summary>
        private static MainWindowViewModel ControllerPage(string controllerNames)
        {
            Machine.Start(ProductName.Server, "/components", "WEBSTUDIO");
            InstallationEnvironment.UserPrefs.ControllerNames = controllerNames;
            return Machine.CreateWizard();
        }
    }
}

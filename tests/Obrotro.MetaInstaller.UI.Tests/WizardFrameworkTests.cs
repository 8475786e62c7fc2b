namespace Obrotro.MetaInstaller.UI.Tests
{
    using System;
    using System.Linq;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.WizardFramework;
    using Xunit;

    /// <summary>
    /// The rules of the wizard framework, through the Server and Print Server wizards as the start creates them.
    /// </summary>
    public class WizardFrameworkTests
    {
        [Theory]
        [InlineData("WEBSTUDIO", typeof(ServerControllerPageViewModel))]
        [InlineData("CONTROLLER", typeof(ServerFeaturesPageViewModel))]
        public void NextGoesToTheNextPageWhoseStateIsOn(string components, Type pageAfterComponents)
        {
            // The upgrade and license server pages (off on a fresh install) lie between the EULA and the components;
            // the controller page is off when the Controller itself is installed.
            var wizard = Machine.StartWizard(ProductName.Server, components);
            ((EulaPageViewModel)wizard.CurrentPage).Accept = true;
            wizard.Next();
            Assert.IsType<ComponentPageViewModel>(wizard.CurrentPage);
            wizard.Next();
            Assert.IsType(pageAfterComponents, wizard.CurrentPage);
        }

        [Fact]
        public void DataModelTurnsControllerNamesIntoAddressesAndWritesEditsBack()
        {
            var wizard = ControllerPage("ddc1.example.com ddc2.example.com");
            var page = (ServerControllerPageViewModel)wizard.CurrentPage;
            Assert.Equal(new[] { "ddc1.example.com", "ddc2.example.com" }, page.RegistryBasedAddresses.Select(a => a.Address));
            Assert.Equal(new[] { 1, 2 }, page.RegistryBasedAddresses.Select(a => a.Index));

            page.DeleteCommand.Execute(page.RegistryBasedAddresses[0]);
            Assert.Equal("ddc2.example.com", InstallationEnvironment.UserPrefs.ControllerNames);
        }

        [Fact]
        public void NextStaysOnAPageWhoseValidationFails()
        {
            // An address typed but not added is added on Next when the user agrees; a duplicate cannot be.
            var wizard = ControllerPage("ddc1.example.com");
            var page = (ServerControllerPageViewModel)wizard.CurrentPage;
            page.CurrentRegistryBasedAddress.Address = "DDC1.example.com";
            wizard.Next();
            Assert.Same(page, wizard.CurrentPage);
            Assert.Contains(PageStrings.ControllerPage_QuestionError, Machine.User.Messages);
        }

        [Fact]
        public void BackGoesToThePreviousPageWhoseStateIsOn()
        {
            var wizard = ControllerPage("ddc1.example.com");
            wizard.BackCommand.Execute(null);
            Assert.IsType<ComponentPageViewModel>(wizard.CurrentPage);
            wizard.BackCommand.Execute(null);
            Assert.IsType<EulaPageViewModel>(wizard.CurrentPage);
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
            Assert.Equal(answer ? InstallResult.UserCancelled : (InstallResult?)null, Machine.ExitResult);
            Assert.Same(page, wizard.CurrentPage);
        }

        /// <summary>
        /// Starts the Server wizard for Web Studio with <paramref name="controllerNames"/> in the user's preferences
        /// (as a resumed or scripted install has them) and walks to its controller page.
        /// </summary>
        private static MainWindowViewModel ControllerPage(string controllerNames)
        {
            Machine.Start(ProductName.Server, "/components", "WEBSTUDIO", "/NOSPLASHSCREEN");
            InstallationEnvironment.UserPrefs.ControllerNames = controllerNames;
            var wizard = MetaInstallerApplication.MainApplication.CreateWizardViewModel();
            wizard.ExitAction = result => Assert.Fail("The wizard ended with " + result);
            wizard.Initialize();
            ((EulaPageViewModel)wizard.CurrentPage).Accept = true;
            wizard.Next();
            wizard.Next();
            Assert.IsType<ServerControllerPageViewModel>(wizard.CurrentPage);
            return wizard;
        }
    }
}

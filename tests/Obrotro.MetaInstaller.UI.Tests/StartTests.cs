/*
 * Checks how a start becomes a wizard. ParseCommandLine fills a fresh InstallerUserPrefs and sets
 * the static application type, and ProductFromExeName maps a setup file name to the product whose
 * wizard StartWizard then opens. Machine.Start runs first so the available installation groups
 * exist for the parser to match component names against.
 */
namespace Obrotro.MetaInstaller.UI.Tests
{
    using System;
    using System.Linq;
    using Obrotro.MetaInstaller.UI.Pages.Connector.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.PrintServer.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.RemotePC.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.SPA.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.SR.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.UserCredential.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;
    using Xunit;
    using ApplicationType = Obrotro.MetaInstaller.MetaInstallerApplication.MetainstallerApplicationType;

    public class StartTests
    {
        /// <summary>
        /// Component names match case-insensitively and come back in their upper-case command-line
        /// form; an unknown switch leaves nothing preselected, resets the type to None and asks for
        /// the launcher.
        /// </summary>
        [Theory]
        [InlineData("/components CONTROLLER,webstudio /XENAPP", "CONTROLLER,WEBSTUDIO", ApplicationType.Xa, false)]
        [InlineData("/NOSPLASHSCREEN /xendesktop", "", ApplicationType.Xd, false)]
        [InlineData("/components VDA /unknown", "", ApplicationType.None, true)]
        public void CommandLineSetsThePreferencesAndTheApplicationType(string commandLine, string preselected, ApplicationType type, bool launcher)
        {
            Machine.Start(ProductName.Server);
            // A new preferences object keeps this parse apart from the preferences Start set up.
            var prefs = new InstallerUserPrefs();

            // The command line is split on spaces, the way the arguments array would hold it.
            var opensLauncher = MetaInstallerApplication.ParseCommandLine(commandLine.Split(' '), prefs, InstallationEnvironment.AvailableInstallationGroups);

            Assert.Equal(preselected, string.Join(",", prefs.PreselectedComponents.Select(group => group.CommandLineName)));
            // ApplicationType is static, so each case checks what its own parse left there.
            Assert.Equal(type, MetaInstallerApplication.ApplicationType);
            Assert.Equal(launcher, opensLauncher);
        }

        /// <summary>
        /// The product is found from the file name alone, whatever the folder or extension looks
        /// like: a Windows path, a Unix path, an upper-case .EXE and no extension all match.
        /// </summary>
        [Theory]
        [InlineData(@"D:\x64\XenDesktop Setup\XenDesktopServerSetup.exe", "WEBSTUDIO", typeof(ServerMainWindowViewModel))]
        [InlineData("XenDesktopVdaSetup.exe", "VDA", typeof(VdaMainWindowViewModel))]
        [InlineData("/media/XenDesktopSRSetup.EXE", "SRSERVER", typeof(SRMainWindowViewModel))]
        [InlineData("XenDesktopConnectorSetup", "CONNECTOR", typeof(ConnectorMainWindowViewModel))]
        [InlineData("XenDesktopUserCredentialServiceSetup.exe", "USERCREDENTIALSERVICE", typeof(UserCredentialMainWindowViewModel))]
        [InlineData("XenDesktopPrintServerSetup.exe", "UPSSERVER", typeof(PrintServerMainWindowViewModel))]
        [InlineData("XenDesktopSPASetup.exe", "SPA", typeof(SPAMainWindowViewModel))]
        [InlineData("XenDesktopRemotePCSetup.exe", "VDA", typeof(RemotePCMainWindowViewModel))]
        public void EachSetupExeOpensItsProductsWizard(string exe, string components, Type wizardType)
        {
            var wizard = Machine.StartWizard(MetaInstallerApplication.ProductFromExeName(exe), components);

            Assert.IsType(wizardType, wizard);
            Assert.NotEmpty(wizard.Pages);
            Assert.Contains(wizard.CurrentPage, wizard.Pages);
            Assert.Contains(wizard.CurrentPage.NavigationTitle, wizard.NavigationTitles);
        }

        [Fact]
        public void AnExeOfNoProductIsRefused()
        {
            // A setup name that names no product throws ArgumentException.
            Assert.Throws<ArgumentException>(() => MetaInstallerApplication.ProductFromExeName(@"C:\media\Setup.exe"));
        }
    }
}

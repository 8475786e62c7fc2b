/*
 * Handles autorun menu requests for the server product. Most requests open the meta installer,
 * preselecting a component by an identifier string, while StoreFront is started through its own
 * installer.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Server.ViewModels
{
    using Obrotro.MetaInstaller;
    using Obrotro.MetaInstaller.Server.Components;
    using Obrotro.MetaInstaller.UI.Common;
    using Obrotro.MetaInstaller.UI.Pages.Common;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.WizardFramework;

    /// <summary>
    /// Autorun ViewModel
    /// </summary>
    public class ServerAutoRunViewModel : AutoRunViewModel, IAutoRunRequestHandler
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ServerAutoRunViewModel(ServerMainWindowViewModel mainWindow)
        {
            MetaInstallerMainWindowViewModel = mainWindow;
        }

        public override void LaunchServerInstallation()
        {
            // Unlike the other launchers, this passes no component identifier.
            ShowMetaInstaller();
        }

        public override void LaunchObrotroStudioInstallation()
        {
            // Each identifier string names the component the meta installer is opened for.
            ShowMetaInstaller("DESKTOPSTUDIO");
        }

        public override void LaunchObrotroWebStudioInstallation()
        {
            ShowMetaInstaller("WEBSTUDIO");
        }

        public override void LaunchObrotroDirectorInstallation()
        {
            ShowMetaInstaller("DESKTOPDIRECTOR");
        }

        public override void LaunchObrotroLicenseServerInstallation()
        {
            ShowMetaInstaller("LICENSESERVER");
        }

        public override void LaunchObrotroStoreFrontInstallation()
        {
            // StoreFront is started from its own installer path through LaunchAppAndClose instead
            // of through the meta installer.
            LaunchAppAndClose(StoreFrontComponent.StoreFrontInstallerPath, null, true);
        }
    }
}

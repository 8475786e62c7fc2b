/*
 * Auto-run screen for the VDA installer, bound to the VDA main window; both launch actions open
 * the same meta-installer.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;

    public class VdaAutoRunViewModel : AutoRunViewModel
    {
        public VdaAutoRunViewModel(VdaMainWindowViewModel mainWindow)
        {
            MetaInstallerMainWindowViewModel = mainWindow;
        }

        /// <summary>
        /// The desktop and server launch choices behave the same here.
        /// </summary>
        public override void LaunchVdaInstallation()
        {
            ShowMetaInstaller();
        }

        public override void LaunchVdaForServersInstallation()
        {
            ShowMetaInstaller();
        }
    }
}

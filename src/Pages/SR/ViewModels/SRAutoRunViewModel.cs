/*
 * Session Recording auto-run view model that keeps the given main window view model and, when
 * asked to launch the SR installation, shows the meta installer.
 */
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.SR.ViewModels
{
    public class SRAutoRunViewModel : AutoRunViewModel
    {
        public SRAutoRunViewModel(SRMainWindowViewModel mainWindowViewModel)
        {
            MetaInstallerMainWindowViewModel = mainWindowViewModel;
        }
        
        public override void LaunchSRInstallation()
        {
            ShowMetaInstaller();
        }
    }
}

using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.RemotePC.ViewModels
{
    /// <summary>
    /// Handles the display of the RemotePC autorun screen.
    /// </summary>
    public class RemotePCAutoRunViewModel : AutoRunViewModel
    {
        public RemotePCAutoRunViewModel(RemotePCMainWindowViewModel mainWindowViewModel)
        {
            // Only the inherited main window property is set; launch actions keep the base
            // behaviour.
            this.MetaInstallerMainWindowViewModel = mainWindowViewModel;
        }
    }
}

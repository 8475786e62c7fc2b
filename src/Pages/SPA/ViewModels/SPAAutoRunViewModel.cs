using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.SPA.ViewModels
{
    /// <summary>
    /// Handles the display of the SPA autorun screen.
    /// </summary>
    public class SPAAutoRunViewModel : AutoRunViewModel
    {
        public SPAAutoRunViewModel(SPAMainWindowViewModel mainWindowViewModel)
        {
            // Sets the inherited main window property; all other behaviour comes from
            // AutoRunViewModel.
            this.MetaInstallerMainWindowViewModel = mainWindowViewModel;
        }
    }
}

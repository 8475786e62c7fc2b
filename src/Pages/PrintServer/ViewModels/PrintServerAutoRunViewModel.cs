using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;

namespace Obrotro.MetaInstaller.UI.Pages.PrintServer.ViewModels
{
    /// <summary>
    /// Handles the display of the PS autorun screen.
    /// </summary>
    public class PrintServerAutoRunViewModel : AutoRunViewModel
    {
        public PrintServerAutoRunViewModel(PrintServerMainWindowViewModel mainWindowViewModel)
        {
            this.MetaInstallerMainWindowViewModel = mainWindowViewModel;
        }

        /// <summary>
        ///  override
        /// </summary>
        public override void LaunchPrintServerInstallation()
        {
           // Replaces the base launch behaviour: on the print server autorun screen this action
           // only calls ShowMetaInstaller.
           this.ShowMetaInstaller();
        }
    }
}

/*
 * Code-behind for the view that the DataTemplated attribute ties to SPAFinishedPageViewModel; it
 * only loads its XAML.
 */
namespace Obrotro.MetaInstaller.UI.Pages.SPA.Views
{
    using Obrotro.Console.CommonControls;
    using Obrotro.MetaInstaller.UI.Pages.SPA.ViewModels;

    /// <summary>
    /// Xaml for SPAFinishedPageView.
    /// </summary>
    [DataTemplated(typeof(SPAFinishedPageViewModel))]
    public partial class SPAFinishedPageView
    {
        public SPAFinishedPageView()
        {
            this.InitializeComponent();
        }
    }
}

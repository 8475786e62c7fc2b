/*
 * Code-behind that only loads the XAML for the view registered as the data template of
 * RebootViewModel.
 */
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    /// <summary>
    /// Interaction logic for RebootView.xaml
    /// </summary>
    [DataTemplated(typeof(RebootViewModel))]
    public partial class RebootView
    {
        public RebootView()
        {
            this.InitializeComponent();
        }
    }
}

/*
 * Code-behind for the UserControl that the DataTemplated attribute pairs with
 * BackgroundApplicationsViewModel; it only builds the XAML.
 */
using System.Windows.Controls;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    /// <summary>
    /// Interaction logic for BackgroundApplicationsView.xaml
    /// </summary>
    [DataTemplated(typeof(BackgroundApplicationsViewModel))]
    public partial class BackgroundApplicationsView : UserControl
    {
        public BackgroundApplicationsView()
        {
            InitializeComponent();
        }
    }
}

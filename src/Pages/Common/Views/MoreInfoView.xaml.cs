/*
 * Sealed code-behind for the view that the DataTemplated attribute pairs with MoreInfoViewModel.
 * It only loads its XAML and has no event or focus handling.
 */
using System.Windows.Controls;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    [DataTemplatedAttribute(typeof(MoreInfoViewModel))]
    // ReSharper disable RedundantExtendsListEntry
    public sealed partial class MoreInfoView : UserControl
    // ReSharper restore RedundantExtendsListEntry
    {
        public MoreInfoView()
        {
            InitializeComponent();
        }
    }
}

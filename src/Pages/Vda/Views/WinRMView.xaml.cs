/*
 * Code-behind for the WinRM view. It only builds the XAML content, and the data template attribute
 * pairs it with its view model.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Xaml;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Vda.Views
{
    /// <summary>
    /// Interaction logic for WinRMView.xaml
    /// </summary>
    [DataTemplated(typeof(WinRMViewModel))]
    public partial class WinRMView : UserControl
    {
        public WinRMView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the view of an ExceptionViewModel; it only loads its markup.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    using System.Windows.Controls;
    using Obrotro.Console.CommonControls;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

    [DataTemplated(typeof(ExceptionViewModel))]
    public partial class ExceptionView
    {
        public ExceptionView()
        {
            this.InitializeComponent();
        }
    }
}

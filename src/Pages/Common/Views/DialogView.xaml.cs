/*
 * Code-behind for the view shown for a DialogViewModel; apart from loading its markup, it has no
 * logic.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using Obrotro.Console.CommonControls;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Microsoft.Practices.Unity;
    using System.Windows.Controls.Primitives;

    [DataTemplated(typeof(DialogViewModel))]
    public partial class DialogView
    {
        public DialogView()
        {
            this.InitializeComponent();
        }
    }
}

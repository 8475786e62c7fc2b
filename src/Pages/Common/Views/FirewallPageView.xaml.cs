/*
 * Code-behind for the firewall page view, which the DataTemplated attribute pairs with
 * FirewallPageViewModel. Once loaded, it subscribes to the view model's lost-keyboard-focus event
 * so that focus goes to the print button.
 */
using System.Windows;
using System.Windows.Controls;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    [DataTemplatedAttribute(typeof(FirewallPageViewModel))]
    // ReSharper disable RedundantExtendsListEntry
    public partial class FirewallPageView : UserControl
    // ReSharper restore RedundantExtendsListEntry
    {
        public FirewallPageView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var vm = DataContext as FirewallPageViewModel;
            // If DataContext is not this view model type at load time, no focus handler is
            // attached.
            if (vm == null) return;

            vm.OnMainWindowsLostKeyboardFocus += (o, args) => FirewallPrintButton.Focus();
        }
    }
}

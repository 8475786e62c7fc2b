/*
 * Code-behind that keeps keyboard focus on the port entry text box. It focuses the text box when
 * the view loads and again whenever the view model reports that the main window lost keyboard
 * focus.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xaml;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Vda.Views
{
    /// <summary>
    ///     Interaction logic for PortPageView.xaml
    /// </summary>
    [DataTemplated(typeof(PortPageViewModel))]
    public partial class PortPageView
    {
        public PortPageView()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            this.SetPageFocus();

            var pageViewModel = this.DataContext as PortPageViewModel;
            if (pageViewModel != null)
            {
                // Unsubscribing first leaves a single subscription even if Loaded fires more than
                // once.
                pageViewModel.OnMainWindowsLostKeyboardFocus -= OnMainWindowsLostKeyboardFocus;
                pageViewModel.OnMainWindowsLostKeyboardFocus += OnMainWindowsLostKeyboardFocus;
            }
        }

        private void OnMainWindowsLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.SetPageFocus();
        }

        private void SetPageFocus()
        {
            // Both Loaded and the lost-focus event end up here.
            this.EnterPortTextBox.Focus();
        }
    }
}

/*
 * Code-behind for the view paired with CeipPageViewModel. When the view loads, it focuses the
 * warning text if ServiceStopped is set and the description text otherwise. It repeats this when
 * the page is activated or the main window loses keyboard focus. It also shows and focuses the
 * connected icon when the view model raises OnConnected, and gives the view model a dialog host
 * built on this view.
 */
using Obrotro.Console.CommonControls;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    [DataTemplated(typeof(CeipPageViewModel))]
    public partial class CeipPageView
    {
        public CeipPageView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void SetFocusOnFirstVisibleControl()
        {
            // Without a bound CeipPageViewModel there is no state to choose from, so focus is left
            // alone.
            var viewModel = DataContext as CeipPageViewModel;
            if (viewModel == null)
            {
                return;
            }
            if (viewModel.ServiceStopped)
            {
                WarningTextBlock.Focus();
                return;
            }
            DescriptionTextBlock.Focus();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "These methods are handling button clicks from xaml")]
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The view model's event hooks and dialog host are set up only if a CeipPageViewModel
            // is bound when Loaded fires.
            var viewModel = DataContext as CeipPageViewModel;
            if (viewModel == null)
            {
                return;
            }
            SetFocusOnFirstVisibleControl();
            viewModel.OnPageActivate += SetFocusOnFirstVisibleControl;
            viewModel.OnMainWindowsLostKeyboardFocus += (o, args) => { SetFocusOnFirstVisibleControl(); };
            viewModel.OnConnected += () =>
            {
                // The icon stays hidden until OnConnected fires; it is then shown and focused so
                // the connection is announced.
                ConnectedIconGroupBox.Visibility = System.Windows.Visibility.Visible;
                ConnectedIconGroupBox.Focus();
            };

            viewModel.CrdentialsDialogHost = new DefaultDialogHost(this);
        }
    }
}

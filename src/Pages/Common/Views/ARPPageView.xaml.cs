/*
 * Code-behind for a window bound to ARPPageViewModel that asks the user to choose Add, Remove,
 * Reconfigure or Quit. Each button handler writes the choice into the view model's Result and then
 * closes the window, so whoever shows the window reads Result after it closes. Quit stores null.
 * The window can be dragged with the left mouse button, and keyboard focus leaving Cancel is sent
 * back to AddButton.
 */
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    /// <summary>
    /// Interaction logic for ARPPageView.xaml
    /// </summary>
    [DataTemplated(typeof(ARPPageViewModel))]
    public partial class ARPPageView
    {
        public ARPPageView()
        {
            InitializeComponent();

            // DragMove lets the user move the borderless area of the window by holding the left
            // mouse button anywhere that doesn't handle the press itself.
            MouseLeftButtonDown += (a, b) => DragMove();

            // Redirecting focus to AddButton keeps tabbing from moving past Cancel and out of the
            // dialog's buttons.
            Cancel.LostKeyboardFocus += CancelOnLostKeyboardFocus;

            Loaded += ARPPageView_Loaded;
        }

        private void ARPPageView_Loaded(object sender, RoutedEventArgs e)
        {
            // Screen readers announce the window by ArpPageTitle; the name falls back to empty
            // when no ARPPageViewModel is bound or the title is null.
            AutomationProperties.SetName(this, (DataContext as ARPPageViewModel)?.ArpPageTitle ?? string.Empty);
        }

        private void CancelOnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
        {
            AddButton.Focus();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "This method is for the controls added through the xaml")]
        public void AddClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ARPPageViewModel;
            // Result is written only when a view model is bound, but the window closes either way.
            if (viewModel != null)
                viewModel.Result = InstallMode.Add;
            Close();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "This method is for the controls added through the xaml")]
        public void RemoveClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ARPPageViewModel;
            if (viewModel != null)
                viewModel.Result = InstallMode.Remove;
            Close();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "This method is for the controls added through the xaml")]
        public void ReconfigureClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ARPPageViewModel;
            if (viewModel != null)
                viewModel.Result = InstallMode.Reconfigure;
            Close();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "This method is for the controls added through the xaml")]
        public void QuitClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ARPPageViewModel;
            // A null Result means the user made no choice.
            if (viewModel != null)
                viewModel.Result = null;
            Close();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "This method is for the controls added through the xaml")]
        private void ARPContentRendered(object sender, System.EventArgs e)
        {
            // Once content is rendered, the window is activated and focused to bring it forward,
            // and Topmost is then cleared so other windows can cover it again.
            Activate();
            Focus();
            Topmost = false;
            // Reset the visibility of the remove button to force it into a consistent state.
            RemoveButton.Visibility = System.Windows.Visibility.Hidden;
            RemoveButton.Visibility = System.Windows.Visibility.Visible;
        }
    }
}

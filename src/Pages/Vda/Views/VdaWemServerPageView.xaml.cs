/*
 * Code-behind for the WEM server page, tied to VdaWemServerPageViewModel through the DataTemplated
 * attribute. It caps the address box at 255 characters and, once loaded, sets the on-premises
 * radio button from the view model's mode. It moves keyboard focus to the address box, the error
 * message or the matching radio button. Key handlers send Enter to the view model's add command,
 * and map Ctrl+Enter and Ctrl+Z to loading the controller list and restoring the user's list.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Vda.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Obrotro.Console.CommonControls;
    using Obrotro.MetaInstaller.UI.Controls;
    using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;

    /// <summary>
    /// Interaction logic for VdaWemServerPageView.xaml
    /// </summary>
    [DataTemplated(typeof(VdaWemServerPageViewModel))]
    public partial class VdaWemServerPageView
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VdaWemServerPageView" /> class.
        /// </summary>
        public VdaWemServerPageView()
        {
            this.InitializeComponent();

            this.AddressTextBox.MaxLength = 255;

            this.Loaded += this.OnLoaded;

            // Only when a screen reader is active, the error message takes focus each time it
            // becomes visible, so that it is read out.
            if (ScreenReader.Enabled)
            {
                this.ErrorMessage.IsVisibleChanged += (sender, args) =>
                {
                    if ((bool)args.NewValue)
                    {
                        this.ErrorMessage.Focus();
                    }
                };
            }
        }

        #endregion Constructors

        #region Other Methods

        #region Method:  OnLoaded
        /// <summary>
        /// The on loaded.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="routedEventArgs">
        /// The routed event args.
        /// </param>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var vm = this.DataContext as VdaWemServerPageViewModel;
            if (vm == null)
            {
                return;
            }
 
            // Reflects the mode the view model settled on in its constructor.
            this.rbWemOnprem.IsChecked = !vm.IsWemConfigCloud;

            // When the main window loses keyboard focus, focus goes to the address box if it is
            // shown, and otherwise to the radio button for the current mode.
            vm.OnMainWindowsLostKeyboardFocus += (o, args) =>
            {
                if (this.AddressTextBox.Visibility == Visibility.Visible)
                {
                    this.AddressTextBox.Focus();
                }
                else if (vm.IsWemConfigCloud)
                {
                    this.rbWemCloud.Focus();
                }
                else 
                {
                    this.rbWemOnprem.Focus();
                }
            };
        }
        #endregion Method:  OnLoaded


        #region Method:  OnTestCompleted
        /// <summary>
        /// The on test completed.
        /// </summary>
        /// <param name="addressViewModel">
        /// The address view model.
        /// </param>
        private void OnTestCompleted(AddressViewModel addressViewModel)
        {
            var vm = this.DataContext as VdaWemServerPageViewModel;
            if (vm == null || addressViewModel == null)
            {
                return;
            }

            // When the tested address is the one in the entry box, focus returns to that box.
            // Otherwise the item's rendered row is looked up and its own text box is focused.
            if (vm.CurrentServerAddr == addressViewModel)
            {
                this.AddressTextBox.Focus();
                return;
            }

            // The container is null when the item has no generated row, and the null checks then
            // skip focusing.
            var dependencyObject = this.WemAddressesItemsControl.ItemContainerGenerator?.ContainerFromItem(addressViewModel);
            var addressView = dependencyObject?.FindVisualChild<AddressView>();
            if (addressView != null)
            {
                addressView.AddressTextBox.Focus();
            }
        }
        #endregion Method:  OnTestCompleted
        #endregion Other Methods

        private void AddressTextBoxInputValidate(object sender, TextCompositionEventArgs e)
        {
            // Character filtering is shared with the server controller page through its static
            // method.
            ServerControllerPageViewModel.AddressTextBoxInputValidate(sender, e);
        }

        private void AddressTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewmodel = this.DataContext as VdaWemServerPageViewModel;
            if (viewmodel == null)
            {
                return;
            }

            if (e.Key == Key.Return)
            {
                // Marked handled so that Return goes no further once the address has been added.
                e.Handled = true;
                viewmodel.AddCommand.Execute(sender);
            }
        }

        /// <summary>
        /// Event Handler For The Preview Key Down Events
        /// Ctrl+Enter loads the controller servers, Ctrl+Z restores the servers entered by the user
        /// </summary>
        private void ConfigPanel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewmodel = this.DataContext as VdaWemServerPageViewModel;

            if (viewmodel != null)
            {
                // Ctrl+Enter is consumed, while Ctrl+Z is left unhandled and can still reach other
                // handlers.
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    switch (e.Key)
                    {
                        case Key.Return:
                            e.Handled = true;
                            viewmodel.LoadDDCservers();
                            break;

                        case Key.Z:
                            viewmodel.LoadUserServers();
                            break;
                    }
                }
            }
        }

    }
}

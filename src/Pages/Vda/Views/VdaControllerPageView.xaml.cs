/*
 * Code-behind for the controller address page. It limits address length, subscribes to the view
 * model's focus and test-completed events when loaded, and forwards typed input to the server
 * page's shared validation. After an address test finishes, focus goes to the text box of
 * whichever address was tested.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xaml;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Controls;
using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;
using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Vda.Views
{
    /// <summary>
    ///     Interaction logic for VdaControllerPageView.xaml
    /// </summary>
    [DataTemplated(typeof(VdaControllerPageViewModel))]
    public partial class VdaControllerPageView
    {
        public VdaControllerPageView()
        {
            this.InitializeComponent();

            // Limits typed entry in the address box to 255 characters.
            this.AddressTextBox.MaxLength = 255;
            this.Loaded += this.OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var viewModel = this.DataContext as VdaControllerPageViewModel;

            if (viewModel != null)
            {
                // When the main window loses keyboard focus, focus returns to the address type
                // combo box.
                viewModel.OnMainWindowsLostKeyboardFocus += (o, args) => { this.cmbAddressType.Focus(); };
                viewModel.OnTestCompleted -= this.OnTestCompleted;
                viewModel.OnTestCompleted += this.OnTestCompleted;
            }
        }

        private void OnTestCompleted(AddressViewModel addressViewModel)
        {
            var viewModel = this.DataContext as VdaControllerPageViewModel;
            if (viewModel == null || addressViewModel == null)
                return;

            // If the tested address is the one being entered, its own text box gets focus.
            // Otherwise the generated container for that item in the registry address list is
            // searched for its AddressView. When no container or view is found, focus is not
            // moved.
            if (viewModel.CurrentServerAddr == addressViewModel)
            {
                this.AddressTextBox.Focus();
            }
            else
            {
                var container =
                    this.RegistryBasedAddressesItemsControl.ItemContainerGenerator?.ContainerFromItem(addressViewModel);
                
                var addressView =
                    container?.FindVisualChild<AddressView>();

                if (addressView != null)
                {
                    addressView.AddressTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// Uses the same input validation as the server controller page.
        /// </summary>
        private void AddressTextBoxInputValidate(object sender, TextCompositionEventArgs e)
        {
            ServerControllerPageViewModel.AddressTextBoxInputValidate(sender, e);
        }
    }
}

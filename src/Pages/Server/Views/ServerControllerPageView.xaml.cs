/*
 * Code-behind that manages keyboard focus and auto-scrolling on the server controller page. Loaded
 * hooks the view model's page-activate, focus-lost and test-completed events.
 * SetFocusOnFirstControl chooses between the new-address text box and the view for the first
 * registry-based address. After an address test, focus moves to the text box of the address that
 * was tested. Scroll changes keep the viewer at its bottom whenever its scrollable height changes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Common.Utilities;
using Obrotro.MetaInstaller.UI.Controls;
using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Server.Views
{
	/// <summary>
	/// Interaction logic for ServerControllerPageView.xaml
	/// </summary>
	[DataTemplated(typeof (ServerControllerPageViewModel))]
	public partial class ServerControllerPageView
	{
		/// <summary>
		/// Last ScrollableHeight seen, starting at 0, so the first growth of the content triggers a
		/// scroll to the end.
		/// </summary>
		private double _scrollViewerHeight;
		public ServerControllerPageView()
		{
			InitializeComponent();
			_scrollViewerHeight = 0;
			AddressTextBox.MaxLength = 255; //dc dns names can be a max of 255 characters

			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			var viewModel = DataContext as ServerControllerPageViewModel;
			if (viewModel == null) return;

			SetFocusOnFirstControl();
			// Removing the handler before adding it keeps one subscription if Loaded fires again
			// for the same view model.
			viewModel.OnPageActivate -= SetFocusOnFirstControl;
			viewModel.OnPageActivate += SetFocusOnFirstControl;
			viewModel.OnMainWindowsLostKeyboardFocus += (o, args) => SetFocusOnFirstControl();
			viewModel.OnTestCompleted -= OnTestCompleted;
			viewModel.OnTestCompleted += OnTestCompleted;
		}

		private void OnTestCompleted(AddressViewModel addressViewModel)
		{
			var viewModel = DataContext as ServerControllerPageViewModel;
			if (viewModel == null || addressViewModel == null) return;

			// The current address uses the page's own AddressTextBox. Other addresses are rendered
			// by the items control, so their generated container is searched for its AddressView.
			if (viewModel.CurrentRegistryBasedAddress == addressViewModel)
			{
				AddressTextBox.Focus();
				return;
			}

			// ContainerFromItem yields null for an item without a generated container; the
			// null-conditional chain then sets no focus.
			var container = RegistryBasedAddressesItemsControl.ItemContainerGenerator?.ContainerFromItem(addressViewModel);
			var element = container?.FindVisualChild<AddressView>();
			element?.AddressTextBox.Focus();
		}

		private void SetFocusOnFirstControl()
		{
			var viewModel = DataContext as ServerControllerPageViewModel;
			if (viewModel == null)
				return;

			// If we are at the root the new server controller will be first 
			if (viewModel.CurrentRegistryBasedAddress.Index == 0)
			{
				AddressTextBox.Focus();
				return;
			}

			// Used when the current address isn't at index 0. If the list is null or empty, focus
			// is left unchanged.
			var lastUsedServerControllerAddressViewmodel = viewModel.RegistryBasedAddresses?.FirstOrDefault();
			if (lastUsedServerControllerAddressViewmodel == null) return;
			var lastUsedContainer = RegistryBasedAddressesItemsControl.ItemContainerGenerator?.ContainerFromItem(lastUsedServerControllerAddressViewmodel);
			var lastUsedAddressView = lastUsedContainer?.FindVisualChild<AddressView>();
			lastUsedAddressView?.SetFocusOnFirstControl();
		}

		private void DDCViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Scrolls to the end only when the scrollable height differs from the last one
			// recorded, so scrolling by the user alone does not cause a jump.
			if (_scrollViewerHeight != DDCViewer.ScrollableHeight)
			{
				_scrollViewerHeight = DDCViewer.ScrollableHeight;
				DDCViewer.ScrollToEnd();
			}

			// Runs on every scroll change, but is skipped when a screen reader is active or the
			// text box is not visible.
			if (AddressTextBox.Visibility == Visibility.Visible && !ApiUtilities.ScreenReaderIsActive)
				AddressTextBox.Focus();

		}

		public void AddressTextBoxInputValidate(object sender, TextCompositionEventArgs e)
		{
			// Text-input validation lives in a static method on the view model; this handler only
			// forwards the event to it.
			ServerControllerPageViewModel.AddressTextBoxInputValidate(sender, e);
		}
	}
}

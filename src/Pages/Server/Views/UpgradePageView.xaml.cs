/*
 * Code-behind for the upgrade page that sets initial keyboard focus. Focus is set once on load,
 * and again whenever the view model reports that the main window lost keyboard focus.
 */
using System.Windows;
using System.Windows.Controls;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Common.Utilities;
using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Server.Views
{
	/// <summary>
	/// Interaction logic for UpgradePageView.xaml
	/// </summary>
	[DataTemplated(typeof(UpgradePageViewModel))]
	public partial class UpgradePageView : UserControl
	{
		public UpgradePageView()
		{
			InitializeComponent();
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			var viewmodel = DataContext as UpgradePageViewModel;
			if (viewmodel != null)
			{
				SetFocusOnFirstControl();
				viewmodel.OnMainWindowsLostKeyboardFocus += (o, args) => SetFocusOnFirstControl();
			}
		}

		private void SetFocusOnFirstControl()
		{
			// With a screen reader active, focus goes to the subtitle group box so its text is
			// read first; otherwise it goes straight to the ready-to-continue checkbox.
			if (ApiUtilities.ScreenReaderIsActive)
			{
				PageSubTitleGroupBox.Focus();
			}
			else
			{
				ReadyToContinueCheckBox.Focus();
			}
		}
	}
}

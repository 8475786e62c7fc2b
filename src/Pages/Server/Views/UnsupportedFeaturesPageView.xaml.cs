using System.Windows.Controls;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Server.Views
{
	/// <summary>
	/// Interaction logic for UnsupportedFeaturesPageView.xaml
	/// PageView for the UnsupportedFeaturesPageViewModel
	/// </summary>
	[DataTemplated(typeof(UnsupportedFeaturesPageViewModel))]
	public partial class UnsupportedFeaturesPageView : UserControl
	{
		/// <summary>
		/// Only builds the XAML tree; this page has no code-behind logic.
		/// </summary>
		public UnsupportedFeaturesPageView()
		{
			InitializeComponent();
		}
	}
}

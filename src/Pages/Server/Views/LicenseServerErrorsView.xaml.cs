/*
 * Code-behind for the view that the DataTemplated attribute pairs with
 * LicenseServerErrorsViewModel; it only loads its XAML.
 */
using System.Windows.Controls;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Server.Views
{
	/// <summary>
	/// Interaction logic for LicenseServerErrorsView.xaml
	/// </summary>
	[DataTemplated(typeof(LicenseServerErrorsViewModel))]
	public partial class LicenseServerErrorsView : UserControl
	{
		public LicenseServerErrorsView()
		{
			InitializeComponent();
		}
	}
}

/*
 * Code-behind for the view that the DataTemplated attribute pairs with
 * ServerPreUpgradeSiteTestsPageViewModel; its constructor only loads the XAML, and nothing else is
 * defined here.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Server.Views
{

	/// <summary>
	/// Interaction logic for ServerPreUpgradeSiteTestsPageView.xaml
	/// </summary>
	[DataTemplated(typeof(ServerPreUpgradeSiteTestsPageViewModel))]
	public partial class ServerPreUpgradeSiteTestsPageView : UserControl
	{
		public ServerPreUpgradeSiteTestsPageView()
		{
			InitializeComponent();
		}
	}
}

/*
 * Code-behind for the view that the DataTemplated attribute pairs with
 * ServerFinishedPageViewModel; it only loads its XAML.
 */
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Server.Views
{
	/// <summary>
	/// Interaction logic for ServerFinishedPageView.xaml
	/// </summary>
	[DataTemplated(typeof(ServerFinishedPageViewModel))]
	public partial class ServerFinishedPageView 
	{
		public ServerFinishedPageView()
		{
			InitializeComponent();
		}
	}
}

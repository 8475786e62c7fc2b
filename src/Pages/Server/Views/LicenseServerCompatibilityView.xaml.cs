/*
 * Code-behind for the license-server compatibility page. Apart from loading its XAML, its only job
 * is to open the express-edition information link from the page's link string through the shell
 * when More Info is clicked.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;

namespace Obrotro.MetaInstaller.UI.Pages.Server.Views
{
	/// <summary>
	/// Interaction logic for LicenseServerCompatibilityView.xaml
	/// </summary>
	[DataTemplated(typeof(LicenseServerCompatiblityViewModel))]
	public partial class LicenseServerCompatibilityView : UserControl
	{
		public LicenseServerCompatibilityView()
		{
			InitializeComponent();
		}

		private void MoreInfoClick(object sender, RoutedEventArgs e)
		{
			var process = new Process();
			// The resource string is handed to the shell with the open verb, so whatever handler
			// is registered for that string opens it.
			process.StartInfo.FileName = PageStrings.LicenseServerCompatibilityPage_ExpressEditionNotAllowedLink;
			process.StartInfo.UseShellExecute = true;
			process.StartInfo.RedirectStandardOutput = false;
			process.StartInfo.Verb = "open";

			try
			{
				process.Start();
			}
			catch (Exception ex)
			{
				Log.TraceException(ex);
			}
		}
	}
}

/*
 * Code-behind for the license server compliance page. Each of the four click handlers passes a
 * link string from PageStrings to openBrowser, which starts it through the shell so the system's
 * default handler opens it. A failure to start is logged rather than thrown.
 */
using System.Windows;
using System.Windows.Controls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using System.Diagnostics;
using Obrotro.Console.CommonControls;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    [DataTemplatedAttribute(typeof(LicenseServerComplianceViewModel))]
    // ReSharper disable RedundantExtendsListEntry
    public partial class LicenseServerCompliancePageView : UserControl
    // ReSharper restore RedundantExtendsListEntry
    {
        public LicenseServerCompliancePageView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var vm = DataContext as LicenseServerComplianceViewModel;
            if (vm == null) return;
        }


		private void MoreInfoClick(object sender, RoutedEventArgs e)
		{
            this.openBrowser(PageStrings.LicenseServerTelemetryPage_Link);
		}

        private void CallHomeLink(object sender, RoutedEventArgs e)
        {
            this.openBrowser(PageStrings.LicenseServerTelemetryPage_CallHomeLink);
        }

        private void CEIPLink(object sender, RoutedEventArgs e)
        {
            this.openBrowser(PageStrings.LicenseServerTelemetryPage_CEIPLink);
        }

        private void TelemetryLink(object sender, RoutedEventArgs e) {
            this.openBrowser(PageStrings.LicenseServerTelemetryPage_ObrotroTelemetryLink);
        }

        /// <summary>
        /// UseShellExecute lets FileName be a URL or document rather than an executable path.
        /// Standard output must stay unredirected, because redirection combined with shell
        /// execution makes Start throw.
        /// </summary>
        private void openBrowser(string url)
		{
            Process processToRun = new Process();
            processToRun.StartInfo.UseShellExecute = true;
            processToRun.StartInfo.RedirectStandardOutput = false;
            processToRun.StartInfo.FileName = url;

            try
            {
                processToRun.Start();
            }
            catch (System.Exception e)
            {
                // Only the exception message is traced, and the click handler gets no sign that
                // the link failed to open.
                Log.TraceErr("$ERR: Unable to open the link {0}", e.Message);
            }

            // Dispose runs after both the success and the failure path and releases the Process
            // object. It does not close the launched browser.
            processToRun.Dispose();
		}
	}
}

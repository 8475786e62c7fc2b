/*
 * Code-behind for the summary page. After loading, it decides which element receives focus
 * whenever the view model reports that the main window lost keyboard focus. It also refreshes the
 * controller-address list when focus arrives.
 */
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Common.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    /// <summary>
    /// Interaction logic for SummaryPageView.xaml
    /// </summary>
    [DataTemplated(typeof(SummaryPageViewModel))]
    public partial class SummaryPageView
    {
        public SummaryPageView()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SummaryPageViewModel vm = this.DataContext as SummaryPageViewModel;

            if (vm != null)
            {
                vm.OnMainWindowsLostKeyboardFocus +=
                    (o, args) =>
                    {
                        // Install and InstallAndActivate focus the installation state text even
                        // when a reboot is needed; other modes focus the reboot text only if
                        // RebootNeeded, and otherwise the scroll viewer.
                        if ((vm.InstallMode == Obrotro.MetaInstaller.InstallMode.Install) || (vm.InstallMode == Obrotro.MetaInstaller.InstallMode.InstallAndActivate))
                        {
                            InstallationStateText.Focus();
                        }                        
                        else if (vm.RebootNeeded)
                        {
                            RebootText.Focus();
                        }
                        else
                        {
                            SummaryScrollView.Focus();
                        }
                    };
            }
        }

        /// <summary>
        /// GotFocus bubbles, so the items view is refreshed whenever the control or any child gains
        /// focus.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            ControllerAddressItems.Items.Refresh();
        }
    }
}

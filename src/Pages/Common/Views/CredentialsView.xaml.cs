/*
 * Code-behind for the credentials view bound to a CredentialsViewModel; it pushes the token box
 * text into the view model and opens links externally.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using System.Windows.Automation.Peers;
    using Obrotro.Console.CommonControls;
    using System.Diagnostics;
    using System.Windows.Documents;

    [DataTemplated(typeof(CredentialsViewModel))]
    public partial class CredentialsView
    {
        public CredentialsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Copies the box text into IdentityToken on each change; the direct cast throws if
        /// DataContext is not a CredentialsViewModel.
        /// </summary>
        private void IdentityTokenBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((CredentialsViewModel)this.DataContext).IdentityToken = this.IdentityTokenBox.Text;
        }

        /// <summary>
        /// Opens the link's URI through the shell and marks the event handled.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(((Hyperlink)sender).NavigateUri.ToString());
            e.Handled = true;
        }

    }
}

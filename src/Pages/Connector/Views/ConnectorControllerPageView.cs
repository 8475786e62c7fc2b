/*
 * Code-behind for the controller address page. It caps address input at 255 characters, keeps the
 * list scrolled to its newest row, keeps focus in the entry box, and passes typed input to the
 * server page's shared validator.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Connector.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Console.CommonControls;
    using Console.CommonControls.Text;
    using Pages.Connector.ViewModels;

    /// <summary>
    /// The connector controller address page view.
    /// </summary>
    [DataTemplated(typeof(ConnectorControllerPageViewModel))]
    public partial class ConnectorControllerPageView
    {
        /// <summary>
        /// The last seen scrollable height; a change means rows were added or removed.
        /// </summary>
        private double _scrollViewerHeight;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorControllerPageView"/> class.
        /// </summary>
        public ConnectorControllerPageView()
        {
            this.InitializeComponent();
            this._scrollViewerHeight = 0;
            this.AddressTextBox.MaxLength = 255;
            if (ScreenReader.Enabled)
            {
                // With a screen reader on, the error message takes focus whenever it becomes
                // visible, so the reader reaches it.
                this.ErrorMessage.IsVisibleChanged += (sender, args) =>
                    {
                        if ((bool)args.NewValue)
                        {
                            this.ErrorMessage.Focus();
                        }
                    };
            }
        }

        private void DDCViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The view scrolls to the end only when the scrollable height changes, for example
            // from 0 to 40 after a row is added. Ordinary scrolling leaves the height unchanged
            // and the position alone.
            if (this._scrollViewerHeight != this.DDCViewer.ScrollableHeight)
            {
                this._scrollViewerHeight = this.DDCViewer.ScrollableHeight;
                this.DDCViewer.ScrollToEnd();
            }

            if (this.AddressTextBox.Visibility == Visibility.Visible)
            {
                this.AddressTextBox.Focus();
            }
        }

        private void AddressTextBoxInputValidate(object sender, TextCompositionEventArgs e)
        {
            Pages.Server.ViewModels.ServerControllerPageViewModel.AddressTextBoxInputValidate(sender, e);
        }
    }
}

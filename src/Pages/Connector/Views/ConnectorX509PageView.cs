namespace Obrotro.MetaInstaller.UI.Pages.Connector.Views
{
    using Console.CommonControls;
    using Pages.Connector.ViewModels;

    /// <summary>
    /// The connector X509 certificate page.
    /// </summary>
    [DataTemplated(typeof(ConnectorX509PageViewModel))]
    public partial class ConnectorX509PageView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorX509PageView"/> class.
        /// </summary>
        public ConnectorX509PageView()
        {
            // Only loads the XAML layout; the page has no other code-behind.
            this.InitializeComponent();
        }
    }
}

namespace Obrotro.MetaInstaller.UI.Pages.Connector.ViewModels
{
    using Pages.Common.ViewModels;

    /// <summary>
    /// Implements a view model used for the AutoRun window.
    /// </summary>
    public class ConnectorAutoRunViewModel : AutoRunViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorAutoRunViewModel"/> class.
        /// </summary>
        /// <param name="mainWindowViewModel">
        /// The connector wizard main window.
        /// </param>
        public ConnectorAutoRunViewModel(ConnectorMainWindowViewModel mainWindowViewModel)
        {
            // The main window is kept on the inherited property, not in a field of this class.
            this.MetaInstallerMainWindowViewModel = mainWindowViewModel;
        }

        /// <summary>
        /// This method essentially launches the MetaInstaller installation experience.
        /// </summary>
        public override void LaunchConnectorInstallation()
        {
            // Launching the connector installation only shows the MetaInstaller wizard; this class
            // adds no other work.
            this.ShowMetaInstaller();
        }
    }
}

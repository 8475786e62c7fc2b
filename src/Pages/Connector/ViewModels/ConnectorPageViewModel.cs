namespace Obrotro.MetaInstaller.UI.Pages.Connector.ViewModels
{
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.WizardFramework;

    /// <summary>
    /// Implements a base view model for the connector pages
    /// </summary>
    public class ConnectorPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Initializes a new instance of the ConnectorPageViewModel class
        /// </summary>
        /// <param name="mainWindowViewModel">
        /// The connector wizard main window.
        /// </param>
        /// <param name="dataModel">
        /// The data Model
        /// </param>
        public ConnectorPageViewModel(MainWindowViewModel mainWindowViewModel, ConnectorDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
        }

        /// <summary>
        /// Gets the connector data model.
        /// </summary>
        /// <value>
        /// The connector data model.
        /// </value>
        public ConnectorDataModel ConnectorDataModel => this.DataModel as ConnectorDataModel;
    }
}

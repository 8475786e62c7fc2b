namespace Obrotro.MetaInstaller.UI.Pages.Connector.ViewModels
{
    using System;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.WizardFramework;

    /// <summary>
    /// Implements a view model for the connector X509 certificate page
    /// </summary>
    public class ConnectorX509PageViewModel : BasePageViewModel
    {
       
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorX509PageViewModel"/> class.
        /// </summary>
        /// <param name="mainWindowViewModel">
        /// Main window view model
        /// </param>
        /// <param name="dataModel">
        /// The data Model
        /// </param>
        public ConnectorX509PageViewModel(MainWindowViewModel mainWindowViewModel, ConnectorDataModel dataModel) : base(mainWindowViewModel, dataModel)
        {
            // The base constructor has already run with the data model; null is rejected here
            // before the page titles are set.
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            this.PageTitle = PageStrings.ConnectorPage_X509_PageTitle;
            this.NavigationTitle = PageStrings.ConnectorPage_X509_NavigationTitle;
        }

        /// <summary>
        /// Determines whether the page is shown.
        /// </summary>
        /// <returns>
        /// True when the installation is interactive else false.
        /// </returns>
        public override bool GetPageState()
        {
            // Non-interactive installs skip this page.
            return InstallationEnvironment.InstallationMode == InstallMode.Interactive;
        }
    }
}

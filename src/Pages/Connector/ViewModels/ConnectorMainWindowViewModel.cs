/*
 * Runs the connector install wizard. One connector data model is passed to every page it builds,
 * and the pages follow a fixed order. On a resumed install, only the pages recorded in the saved
 * wizard state are enabled, and the wizard jumps to the progress page. Leaving the wizard hides
 * this window and shows the autorun window, which is created on first use and reused afterwards.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Connector.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.WizardFramework;

    using Microsoft.Practices.Unity;
    using Obrotro.MetaInstaller.UI.Pages.Common.Views;

    /// <summary>
    /// ViewModel of the MetaInstaller's main window.
    /// </summary>
    public class ConnectorMainWindowViewModel : MainWindowViewModel
    {
        /// <summary>
        /// defines the data model used by the wizard
        /// </summary>
        private readonly ConnectorDataModel _dataModel;

        /// <summary>
        /// Installation action
        /// </summary>
        private readonly DoInstall _installAction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorMainWindowViewModel"/> class.
        /// </summary>
        /// <param name="container">Unity container.</param>
        /// <param name="dataModel">The data model.</param>
        /// <param name="installAction">The installation action.</param>
        /// <param name="shortApplicationNameWithVersion">The short application name with version.</param>
        public ConnectorMainWindowViewModel(IUnityContainer container, ConnectorDataModel dataModel, DoInstall installAction, string shortApplicationNameWithVersion)
            : base(container, shortApplicationNameWithVersion)
        {
            // A null data model fails here, before any page is built, since every page in
            // CreatePages receives it.
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            this._dataModel = dataModel;
            // With no install action given, the installation manager's DoAction is used, and the
            // progress page receives whichever delegate ends up here.
            this._installAction = installAction ?? InstallationEnvironment.Manager.DoAction;
            this.ExitAction = CoreUtilities.ExitAction;
        }

        /// <summary>
        /// Create the sequence of pages used by the wizard.
        /// </summary>
        /// <returns>
        /// The sequence of pages used.
        /// </returns>
        protected override IEnumerable<WizardPage> CreatePages()
        {
            // Array order is the wizard order, with the controller address page after component
            // selection. The progress page also receives the page list and the install action.
            return new WizardPage[]
                       {
                           new EulaPageViewModel(this, this._dataModel),
                           new ConnectorX509PageViewModel(this, this._dataModel),
                           new ComponentPageViewModel(this, this._dataModel),
                           new ConnectorControllerPageViewModel(this, this._dataModel),
                           new FirewallPageViewModel(this, this._dataModel),
                           new SummaryPageViewModel(this, this._dataModel),
                           new ProgressPageViewModel(this, this._dataModel, this.Pages, this._installAction),
                           new FinishedPageViewModel(this, this._dataModel)
                       };
        }

        public override void Initialize()
        {
            base.Initialize();

            if (InstallationEnvironment.UserPrefs.InstallationResuming)
            {
                // First throws if the resumed preferences hold no WizardState, so a resume needs
                // one to have been saved.
                var state = (WizardState)InstallationEnvironment.UserPrefs.Metadata.Where(metadata => metadata is WizardState).First();
                foreach (WizardPage page in this.Pages)
                {
                    // A page stays enabled only if its assembly-qualified type name is listed in
                    // the saved state. The progress page becomes current whether or not it is
                    // listed.
                    page.Enabled = state.Pages.Contains(page.GetType().AssemblyQualifiedName);
                    if (page is ProgressPageViewModel)
                    {
                        this.CurrentPage = page;
                    }
                }
            }

            this.RefreshPage();
        }

        /// <summary>
        /// Attempt to return to the page before starting the wizard.
        /// </summary>
        protected override void GoToPreWizardState()
        {
            this.Visible = Visibility.Hidden;

            MetaInstallerApplication.ReleaseSingleInstanceMutex();

            // Load the autorun page into the main window.
            if (MetaInstallerWpfApplication.AutoRunWindow == null)
            {
                // The autorun window is built once and stored on the application. Its view model
                // is shown only when the ready event reports true.
                var vm = new ConnectorAutoRunViewModel(this);
                MetaInstallerWpfApplication.AutoRunWindow = new AutorunWindow(vm);
                vm.AutoRunReadyEventHandler += b =>
                    {
                        if (b && MetaInstallerWpfApplication.AutoRunWindow.Dispatcher != null)
                        {
                            // Invoke runs the visibility change on the autorun window's dispatcher
                            // thread.
                            MetaInstallerWpfApplication.AutoRunWindow.Dispatcher.Invoke(
                                new Action(
                                    () =>
                                        {
                                            vm.Visible = Visibility.Visible;
                                        }));
                        }
                    };
            }
            else
            {
                // The reused window's DataContext is cast to ConnectorAutoRunViewModel, so it must
                // be the view model set when the window was built above.
                var dataContext =
                    (ConnectorAutoRunViewModel)MetaInstallerWpfApplication.AutoRunWindow.DataContext;
                dataContext.Visible = Visibility.Visible;
            }
        }
    }
}

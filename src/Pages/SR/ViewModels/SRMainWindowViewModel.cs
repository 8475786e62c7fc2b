using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Pages.Common.Views;
using Obrotro.MetaInstaller.WizardFramework;
using Microsoft.Practices.Unity;
using static Obrotro.MetaInstaller.InstallationEnvironment;

namespace Obrotro.MetaInstaller.UI.Pages.SR.ViewModels
{
    /// <summary>
    ///     This is the ViewModel associated wit the main window of the wizard.
    /// </summary>
    public class SRMainWindowViewModel : MainWindowViewModel
    {
        private readonly SRDataModel _dataModel;
        private readonly DoInstall _installAction;

        /// <summary>
        ///     Initializes a new instance of the SRMainWindowViewModel class.
        /// </summary>
        /// <param name="container">The IUnityContainer instance to use for dependency injection.</param>
        /// <param name="dataModel">The data model used by the pages.</param>
        /// <param name="installAction">The install action; the installation manager's action is used when null.</param>
        /// <param name="shortApplicationNameWithVersion">The short application name with its version.</param>
        public SRMainWindowViewModel(IUnityContainer container, SRDataModel dataModel, DoInstall installAction, 
            string shortApplicationNameWithVersion)
            : base(container, shortApplicationNameWithVersion)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            _dataModel = dataModel;
            // A null installAction falls back to the installation manager's action; whichever is
            // chosen is what the progress page runs.
            _installAction = installAction ?? new DoInstall(InstallationEnvironment.Manager.DoAction);
            ExitAction = CoreUtilities.ExitAction;
        }

        /// <summary>
        ///     The array of pages to be displayed, and their order.
        /// </summary>
        protected override IEnumerable<WizardPage> CreatePages()
        {
            // The array order is the order the wizard shows the pages. Initialize finds the
            // progress page by type when resuming, so it must stay in this list.
            return new WizardPage[]
                   {
                       new EulaPageViewModel(this, _dataModel),
                       new SRComponentPageViewModel(this, _dataModel),
                       new SRFeaturesPageViewModel(this, _dataModel),                       
                       new SRDatabaseAndServerConfigPageViewModel(this, _dataModel),
                       new SRLoggingConfigPageViewModel(this, _dataModel),
                       new SRAgentConfigPageViewModel(this, _dataModel),
                       new SummaryPageViewModel(this, _dataModel),
                       new ProgressPageViewModel(this, _dataModel, Pages, _installAction),
                       new FinishedPageViewModel(this, _dataModel)
                   };
        }

        /// <summary>
        ///     Initializes whatever state is needed in order to present this wizard.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (UserPrefs.InstallationResuming)
            {
                // First() throws InvalidOperationException if a resumed installation has no
                // WizardState in its metadata.
                WizardState wizardState =
                    (WizardState)UserPrefs.Metadata.Where(metadata => metadata is WizardState).First();

                foreach (WizardPage page in Pages)
                {
                    // Pages are matched by assembly-qualified type name. Renaming, moving or
                    // re-versioning a page class changes that name, and the page is then disabled
                    // on resume.
                    page.Enabled = wizardState.Pages.Contains(page.GetType().AssemblyQualifiedName);

                    if (page is ProgressPageViewModel)
                    {
                        // Resuming jumps straight to the progress page instead of the first page.
                        CurrentPage = page;
                    }
                }
            }

            // Runs in both cases, after CurrentPage may have been moved to the progress page.
            RefreshPage();
        }

        /// <summary>
        /// Transition out of a wizard back to the non-wizard state.
        /// </summary>
        protected override void GoToPreWizardState()
        {
            Visible = Visibility.Hidden;
            MetaInstallerApplication.ReleaseSingleInstanceMutex();
            // The autorun window is built once and reused. Later calls reshow it through its
            // DataContext, which must be an SRAutoRunViewModel or the cast throws.
            if (MetaInstallerWpfApplication.AutoRunWindow == null)
            {
                var autoRunViewModel = new SRAutoRunViewModel(this);

                MetaInstallerWpfApplication.AutoRunWindow = new AutorunWindow(autoRunViewModel);
                // A new autorun window becomes visible only once its view model reports ready.
                // Invoke applies that change on the window's dispatcher thread.
                autoRunViewModel.AutoRunReadyEventHandler += isAutorunReady =>
                {
                    if (isAutorunReady && MetaInstallerWpfApplication.AutoRunWindow.Dispatcher != null)
                    {
                        MetaInstallerWpfApplication.AutoRunWindow.Dispatcher.Invoke(
                            () => { autoRunViewModel.Visible = Visibility.Visible; });
                    }
                };
            }
            else
            {
                var autoRunViewModel = (SRAutoRunViewModel)MetaInstallerWpfApplication.AutoRunWindow.DataContext;

                autoRunViewModel.Visible = Visibility.Visible;
            }
        }
    }
}

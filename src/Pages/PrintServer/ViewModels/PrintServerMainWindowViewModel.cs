/*
 * Drives the print-server install wizard. The constructor takes the shared data model and an
 * install delegate, and CreatePages builds a fixed sequence of pages that all share that model.
 * Initialize either starts normally or, when a saved installation is resuming, re-enables only the
 * pages recorded in the saved WizardState and jumps to the progress page. GoToPreWizardState hides
 * the wizard, releases the single-instance mutex and brings back the autorun window, creating it
 * with a PrintServerAutoRunViewModel bound to this view model on first use, or else making the
 * existing window's data context visible.
 */
namespace Obrotro.MetaInstaller.UI.Pages.PrintServer.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using static Obrotro.MetaInstaller.CoreUtilities;
    using static Obrotro.MetaInstaller.InstallationEnvironment;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.Views;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.WizardFramework;

    using Microsoft.Practices.Unity;

    /// <summary>
    /// View model for main window page controller.
    /// </summary>
    public class PrintServerMainWindowViewModel : MainWindowViewModel
    {
        private readonly PrintServerDataModel _dataModel;
        private readonly DoInstall _installAction;

        public PrintServerMainWindowViewModel(
            IUnityContainer container,
            PrintServerDataModel dataModel,
            DoInstall installAction,
            string shortApplicationNameWithVersion)
            : base(container, shortApplicationNameWithVersion)
        {
            // A null data model is rejected up front because every page built in CreatePages
            // receives it.
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");
            this._dataModel = dataModel;

            // When no delegate is supplied, installation falls back to the environment manager's
            // DoAction, and this is the delegate the progress page receives.
            this._installAction = installAction ?? InstallationEnvironment.Manager.DoAction;

            this.ExitAction = CoreUtilities.ExitAction;
        }

        protected override IEnumerable<WizardPage> CreatePages()
        {
            // List order is the wizard's page order: EULA, components, firewall, summary,
            // progress, finished.
            return new List<WizardPage>
            {
                new EulaPageViewModel(this, this._dataModel),
                new ComponentPageViewModel(this, this._dataModel),
                new FirewallPageViewModel(this, this._dataModel),
                new SummaryPageViewModel(this, this._dataModel),
                new ProgressPageViewModel(this, this._dataModel, this.Pages, this._installAction),
                new FinishedPageViewModel(this, this._dataModel)
            };
        }

        public override void Initialize()
        {
            base.Initialize();
            // Resuming requires UserPrefs.Metadata to hold a WizardState; First() throws
            // InvalidOperationException if none is present.
            if (InstallationEnvironment.UserPrefs.InstallationResuming)
            {
                // Resume wizard at progress page
                var state =
                    (WizardState)
                        InstallationEnvironment.UserPrefs.Metadata.Where(x => x is WizardState).First();
                foreach (var page in Pages)
                {
                    // A page stays enabled only if its assembly-qualified type name was saved in
                    // the state, so renaming, moving or re-versioning a page class disables it on
                    // resume.
                    page.Enabled = state.Pages.Contains(page.GetType().AssemblyQualifiedName);
                    if (page is ProgressPageViewModel)
                    {
                        this.CurrentPage = page;
                    }
                }
            }

            // Runs on both paths, after CurrentPage may have been moved to the progress page.
            this.RefreshPage();
        }

        protected override void GoToPreWizardState()
        {
            this.Visible = Visibility.Hidden;

            MetaInstaller.MetaInstallerApplication.ReleaseSingleInstanceMutex();

            // Show autorun screen again
            if (MetaInstaller.MetaInstallerWpfApplication.AutoRunWindow == null)
            {
                var viewModel = new PrintServerAutoRunViewModel(this);
                MetaInstaller.MetaInstallerWpfApplication.AutoRunWindow = new AutorunWindow(viewModel);
                // The autorun window is made visible only once its view model reports ready,
                // through the window's dispatcher; a not-ready signal leaves it hidden.
                viewModel.AutoRunReadyEventHandler += ready =>
                {
                    if (ready && MetaInstaller.MetaInstallerWpfApplication.AutoRunWindow.Dispatcher != null)
                    {
                        MetaInstaller.MetaInstallerWpfApplication.AutoRunWindow.Dispatcher.Invoke(() => { viewModel.Visible = Visibility.Visible; });
                    }
                };
            }
            else
            {
                ((PrintServerAutoRunViewModel)MetaInstaller.MetaInstallerWpfApplication.AutoRunWindow.DataContext).Visible = Visibility.Visible;
            }

        }
    }
}

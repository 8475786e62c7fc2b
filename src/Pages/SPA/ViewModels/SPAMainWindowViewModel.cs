/*
 * Drives the SPA install wizard over an SPADataModel. CreatePages builds seven pages in order,
 * using SPA-specific optional-component, summary and finished pages alongside the common EULA,
 * component, firewall and progress pages. Initialize re-enables only the pages saved in a
 * WizardState and moves to the progress page when an installation is resuming, then refreshes the
 * current page. GoToPreWizardState hides the wizard, releases the single-instance mutex and shows
 * the autorun window again, building it around an SPAAutoRunViewModel if none exists yet.
 */
namespace Obrotro.MetaInstaller.UI.Pages.SPA.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Obrotro.MetaInstaller.UI.Pages.Common.Views;
    using Obrotro.MetaInstaller.WizardFramework;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;
    using Obrotro.MetaInstaller.UI.DataModels;
    using static Obrotro.MetaInstaller.InstallationEnvironment;
    using Obrotro.MetaInstaller.UI.Pages.Common;

    using Microsoft.Practices.Unity;

    using System.Windows.Threading;
    using System.Windows;

    /// <summary>
    /// View model for main window page controller.
    /// </summary>
    public class SPAMainWindowViewModel : MainWindowViewModel
    {
        /// <summary>
        /// Shared by all pages and never reassigned after construction.
        /// </summary>
        readonly SPADataModel _dataModel;
        readonly DoInstall _installAction;

        public SPAMainWindowViewModel(
            IUnityContainer container,
            SPADataModel dataModel,
            DoInstall installAction,
            string shortApplicationNameWithVersion)
            : base(container, shortApplicationNameWithVersion)
        {
            // Null is rejected because the pages built in CreatePages depend on it.
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");
            this._dataModel = dataModel;

            // Uses the environment manager's DoAction when no install delegate is given.
            this._installAction = installAction ?? InstallationEnvironment.Manager.DoAction;

            this.ExitAction = CoreUtilities.ExitAction;
        }

        protected override IEnumerable<WizardPage> CreatePages()
        {
            // The SPA summary page adds an upgrade/uninstall confirmation on Finish, and the SPA
            // finished page may launch the admin console.
            return new List<WizardPage>
            {
                new EulaPageViewModel(this, _dataModel),
                new ComponentPageViewModel(this, _dataModel),
                new SPAOptionalComponentPageViewModel(this, _dataModel),
                new FirewallPageViewModel(this, _dataModel),
                new SPASummaryPageViewModel(this, _dataModel),
                new ProgressPageViewModel(this, _dataModel, this.Pages, _installAction),
                new SPAFinishedPageViewModel(this, _dataModel)
            };
        }

        public override void Initialize()
        {
            base.Initialize();

            // When resuming, a WizardState must exist in UserPrefs.Metadata, or First() throws
            // InvalidOperationException.
            if (InstallationEnvironment.UserPrefs.InstallationResuming)
            {
                // Resume wizard at progress page
                WizardState state =
                    (WizardState)
                        InstallationEnvironment.UserPrefs.Metadata.Where(x => x is WizardState).First();
                foreach (var page in Pages)
                {
                    // Enabled is set for every page, so pages missing from the saved list are
                    // switched off, not merely left as they were.
                    page.Enabled = state.Pages.Contains(page.GetType().AssemblyQualifiedName);
                    if (page is ProgressPageViewModel)
                    {
                        this.CurrentPage = page;
                    }
                }
            }

            // Called unconditionally, so CurrentPage must be valid after base.Initialize.
            this.RefreshPage();
        }

        protected override void GoToPreWizardState()
        {
            this.Visible = Visibility.Hidden;

            MetaInstaller.MetaInstallerApplication.ReleaseSingleInstanceMutex();

            // Show autorun screen again
            if (MetaInstaller.MetaInstallerWpfApplication.AutoRunWindow == null)
            {
                var viewModel = new SPAAutoRunViewModel(this);
                MetaInstaller.MetaInstallerWpfApplication.AutoRunWindow = new AutorunWindow(viewModel);
                // The new autorun window stays hidden until its view model raises the ready event
                // with true.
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
                ((SPAAutoRunViewModel)MetaInstaller.MetaInstallerWpfApplication.AutoRunWindow.DataContext).Visible = Visibility.Visible;
            }
        }
    }
}

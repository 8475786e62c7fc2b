/*
 * Drives the RemotePC install wizard over a VdaDataModel, with ten pages in fixed order:
 * components, controller, rendezvous, port, features, firewall, summary, progress, CEIP and
 * finished, all sharing the same data model. Initialize resumes at the progress page from a saved
 * WizardState when the installation is resuming, enabling only the recorded pages. It then
 * refreshes the current page only when at least one page exists. GoToPreWizardState hides the
 * wizard, releases the single-instance mutex and shows the autorun window, creating it with a
 * RemotePCAutoRunViewModel the first time and otherwise making the existing window's
 * RemotePCAutoRunViewModel visible.
 */
using static Obrotro.MetaInstaller.InstallationEnvironment;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages;
using Obrotro.MetaInstaller.UI.Pages.Common;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Pages.Common.Views;
using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Obrotro.MetaInstaller.UI.Pages.RemotePC.ViewModels
{
    /// <summary>
    /// View model for main window page controller.
    /// </summary>
    public class RemotePCMainWindowViewModel : MainWindowViewModel
    {
        /// <summary>
        /// Assigned only in the constructor and handed to every page.
        /// </summary>
        VdaDataModel _dataModel;
        readonly DoInstall _installAction;

        public RemotePCMainWindowViewModel(
                    IUnityContainer container,
                    VdaDataModel dataModel,
                    DoInstall installAction,
                    String shortApplicationNameWithVersion)
            : base(container, shortApplicationNameWithVersion)
        {
            // Checked before use because each page constructor receives this model.
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");
            this._dataModel = dataModel;

            // Falls back to the environment manager's DoAction when the caller passes no install
            // delegate.
            this._installAction = installAction ?? InstallationEnvironment.Manager.DoAction;

            this.ExitAction = CoreUtilities.ExitAction;
        }

        protected override IEnumerable<WizardPage> CreatePages()
        {
            // The rendezvous page reads dataModel.OptionalComponents in its constructor, so the
            // data model must already hold its optional components when this list is built.
            return new List<WizardPage>
            {
                new ComponentPageViewModel(this, _dataModel),
                new VdaControllerPageViewModel(this, _dataModel),
                new VdaRendezvousPageViewModel(this, _dataModel),
                new PortPageViewModel(this, _dataModel),
                new VdaFeaturesPageViewModel(this, _dataModel),
                new FirewallPageViewModel(this, _dataModel),
                new VdaSummaryPageViewModel(this, _dataModel),
                new ProgressPageViewModel(this, _dataModel, this.Pages, _installAction),
                new CeipPageViewModel(this, _dataModel),
                new FinishedPageViewModel(this, _dataModel)
            };
        }

        public override void Initialize()
        {
            base.Initialize();

            // The resume path expects a WizardState entry in UserPrefs.Metadata; First() throws if
            // there is none.
            if (InstallationEnvironment.UserPrefs.InstallationResuming)
            {
                // Resume wizard at progress page
                WizardState state =
                    (WizardState)
                        InstallationEnvironment.UserPrefs.Metadata.Where(x => x is WizardState).First();
                foreach (var page in Pages)
                {
                    // Pages are matched to the saved state by assembly-qualified type name, and
                    // any page not recorded is disabled.
                    page.Enabled = state.Pages.Contains(page.GetType().AssemblyQualifiedName);
                    if (page is ProgressPageViewModel)
                    {
                        this.CurrentPage = page;
                    }
                }
            }

            // RefreshPage is skipped when the page list is empty.
            if (0 < this.Pages.Count)
            {
                this.RefreshPage();
            }
        }

        protected override void GoToPreWizardState()
        {
            this.Visible = Visibility.Hidden;

            MetaInstaller.MetaInstallerApplication.ReleaseSingleInstanceMutex();

            // Show autorun screen again
            if (MetaInstaller.MetaInstallerWpfApplication.AutoRunWindow == null)
            {
                var viewModel = new RemotePCAutoRunViewModel(this);
                MetaInstaller.MetaInstallerWpfApplication.AutoRunWindow = new AutorunWindow(viewModel);
                // Visibility is switched on the window's dispatcher, and only when the view model
                // signals ready.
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
                ((RemotePCAutoRunViewModel)MetaInstaller.MetaInstallerWpfApplication.AutoRunWindow.DataContext).Visible = Visibility.Visible;
            }
        }
    }
}

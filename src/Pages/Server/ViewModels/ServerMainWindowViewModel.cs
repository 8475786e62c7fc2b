/*
 * Main window view model for the server install wizard. It builds the ordered list of wizard pages
 * and, whenever CurrentPage changes, swaps the Cancel command. On the progress page, Cancel
 * becomes a confirm-and-roll-back command that sets Canceled on the shared data model; on every
 * other page the base cancel command is restored. On a resumed installation, Initialize re-enables
 * only the pages saved in WizardState metadata and jumps to the progress page. GoToPreWizardState
 * hides this window and shows the autorun window, which is created once and reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obrotro.MetaInstaller.UI.Common.Controls;
using Obrotro.MetaInstaller.UI.Pages.Common.Views;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Pages.Common;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.WizardFramework;
using Obrotro.Console.CommonControls.DialogHost;
using Microsoft.Practices.Unity;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using System.Windows.Input;

namespace Obrotro.MetaInstaller.UI.Pages.Server.ViewModels
{
    public class ServerMainWindowViewModel : MainWindowViewModel
    {
        private readonly ServerDataModel _dataModel;
        private readonly ICommand _cancelRollbackCommand;
        private readonly ICommand _cancelWizardCommand;
        private readonly DoInstall _installAction;
        private bool _cancelRollbackCommandCanExecute;

        /// <summary>
        /// dataModel is required. A null installAction falls back to the installation manager's
        /// DoAction.
        /// </summary>
        public ServerMainWindowViewModel(IUnityContainer container, ServerDataModel dataModel, DoInstall installAction ,string shortApplicationNameWithVersion) : base(container, shortApplicationNameWithVersion)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }
            _dataModel = dataModel;
            _installAction = installAction ?? new DoInstall(InstallationEnvironment.Manager.DoAction);
            ExitAction = CoreUtilities.ExitAction;
            // The base command is captured before any swap, so ChangeCancelCommand can restore it
            // when the user leaves the progress page.
            _cancelWizardCommand = base.CancelCommand;
            // Rollback-cancel is only possible on a fresh install, not during an upgrade, and this
            // is decided once, at construction.
            _cancelRollbackCommandCanExecute = !InstallationEnvironment.Upgrading && InstallationEnvironment.InstallationMode == InstallMode.Install;
            _cancelRollbackCommand = new SimpleParameterCommand(CancelRollbackCommandExecute, CancelRollbackCommandCanExecute);
            RegisterOnPropertyChangedHandler(() => CurrentPage, ChangeCancelCommand);
        }

        private bool CancelRollbackCommandCanExecute(object arg)
        {
            return _cancelRollbackCommandCanExecute;
        }

        /// <summary>
        /// If the user confirms, the command marks the data model as canceled and then disables
        /// itself so it cannot be run again. If the user declines, nothing changes.
        /// </summary>
        private void CancelRollbackCommandExecute(object obj)
        {
            IDialogHost dialogHost = Container.Resolve<IDialogHost>();

            bool answer = Container.Resolve<IMessageDialog>().ShowQuestion(dialogHost, new SimpleMessage(new SimpleMessageViewModel(WizardFramework.Properties.Resources.CancelDialogText)));

            if (answer)
            {
                _dataModel.Canceled = true;
                _cancelRollbackCommandCanExecute = false;
            }
        }

        private void ChangeCancelCommand()
        {
            // The "is" check also matches any subclass of ProgressPageViewModel.
            if (CurrentPage is ProgressPageViewModel)
            {
                CancelCommand = _cancelRollbackCommand;
                return;       
            }
            CancelCommand = _cancelWizardCommand;
        }

        /// <summary>
        /// The order of this array is the order of the wizard pages. The progress page receives the
        /// Pages collection and the install action.
        /// </summary>
        protected override IEnumerable<WizardPage> CreatePages()
        {
            WizardPage licenseServerPage;
            
            // Which licensing page is used depends on the LSErrorsPoi feature flag: the
            // compatibility page when it is off, the errors page when it is on.
            if (!EnabledFeatures.LSErrorsPoi)
            {
                licenseServerPage = new LicenseServerCompatiblityViewModel(this, _dataModel);
            }
            else
            {
                licenseServerPage = new LicenseServerErrorsViewModel(this, _dataModel);
            }

            return new WizardPage[]
            {
               
                new EulaPageViewModel(this, _dataModel),
                new UpgradePageViewModel(this, _dataModel),
                licenseServerPage,
                new ComponentPageViewModel(this, _dataModel),

                new UnsupportedFeaturesPageViewModel(this, _dataModel),
                new ServerPreUpgradeSiteTestsPageViewModel(this, _dataModel),
                
                new ServerControllerPageViewModel(this, _dataModel),
                new ServerFeaturesPageViewModel(this, _dataModel),
                
                new FirewallPageViewModel(this, _dataModel),
                new SummaryPageViewModel(this, _dataModel),
                new ServerProgressPageViewModel(this, _dataModel, Pages, _installAction),
                
                new CeipPageViewModel(this, _dataModel),
                new LicenseServerComplianceViewModel(this, _dataModel),

                new ServerFinishedPageViewModel(this, _dataModel),
            };
        }

        public override void Initialize()
        {
            // Component dependencies are updated after base initialization, before any resume
            // state is applied.
            base.Initialize();
            _dataModel.UpdateComponentDependencies();

            if (InstallationEnvironment.UserPrefs.InstallationResuming)
            {
                // Should only be called when the installation is resuming, no errors here
                var state = (WizardState)InstallationEnvironment.UserPrefs.Metadata.Where(metadata => metadata is WizardState).First();

                // A page stays enabled only if its assembly-qualified type name appears in the
                // saved state. A page whose name is not listed, for example the EULA page when it
                // was skipped before, is disabled.
                foreach (WizardPage page in Pages)
                {
                    page.Enabled = state.Pages.Contains(page.GetType().AssemblyQualifiedName);
                    
                    // If several pages matched, the last one in the order would become current.
                    if (page is ProgressPageViewModel)
                    {
                        CurrentPage = page;
                    }
                }
            }

            // The page is refreshed only when at least one page exists.
            if (0 < Pages.Count)
            {
                RefreshPage();
            }
        }

        protected override void GoToPreWizardState()
        {
            Visible = Visibility.Hidden;
            // The single-instance mutex is released at the same time as this window is hidden.
            MetaInstallerApplication.ReleaseSingleInstanceMutex();

            if (MetaInstallerWpfApplication.AutoRunWindow == null)
            {
                var viewModel = new ServerAutoRunViewModel(this);
                MetaInstallerWpfApplication.AutoRunWindow = new AutorunWindow(viewModel);

                // The new autorun view model becomes visible only once it reports that it is
                // ready, and the change is run on the autorun window's dispatcher.
                viewModel.AutoRunReadyEventHandler += delegate(bool ready)
                {
                    if (ready && MetaInstallerWpfApplication.AutoRunWindow.Dispatcher != null)
                    {
                        MetaInstallerWpfApplication.AutoRunWindow.Dispatcher.Invoke(new Action(() => { viewModel.Visible = Visibility.Visible; }));
                    }
                };
            }
            else
            {
                // The existing window is reused, and its DataContext is expected to be a
                // ServerAutoRunViewModel.
                var viewModel = (ServerAutoRunViewModel) MetaInstallerWpfApplication.AutoRunWindow.DataContext;
                viewModel.Visible = Visibility.Visible;
            }
        }
    }
}

/*
 * Main window view model for the user credential installer. It builds a fixed six-page wizard
 * whose pages share one UserCredentialDataModel. On a resumed installation, it restores which
 * pages are enabled from the saved WizardState and moves to the progress page. Leaving for the
 * pre-wizard state hides this window and shows an auto-run window, which is created once and then
 * reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.Views;
using Obrotro.MetaInstaller.WizardFramework;
using Microsoft.Practices.Unity;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using static Obrotro.MetaInstaller.InstallationEnvironment;

namespace Obrotro.MetaInstaller.UI.Pages.UserCredential.ViewModels
{
	public class UserCredentialMainWindowViewModel : MainWindowViewModel
	{
		private readonly UserCredentialDataModel _dataModel;
		private readonly DoInstall _installAction;

		public UserCredentialMainWindowViewModel(IUnityContainer container, UserCredentialDataModel dataModel , DoInstall installAction , string shortApplicationNameWithVersion) : base(container , shortApplicationNameWithVersion)
		{
			// A null data model is rejected here, before any page can be built with it.
			if (dataModel == null)
			{
				throw new ArgumentNullException("dataModel");
			}
			_dataModel = dataModel;
			// Need to set an exit action to allow the wht command line interface flags to work correctly.
			_installAction = installAction ?? new DoInstall(Manager.DoAction);
			ExitAction = CoreUtilities.ExitAction;
		}

		protected override IEnumerable<WizardPage> CreatePages()
		{
			// Array order is the wizard's page order. The progress page also receives the Pages
			// collection and the install action that it runs.
			return new WizardPage[] 
			{
				new EulaPageViewModel(this, _dataModel),
				new ComponentPageViewModel(this, _dataModel),
				new FirewallPageViewModel(this, _dataModel),
				new SummaryPageViewModel(this, _dataModel),
				new ProgressPageViewModel(this, _dataModel, Pages, _installAction),
				new FinishedPageViewModel(this, _dataModel)
			};
		}

		public override void Initialize()
		{
			base.Initialize();

			if (UserPrefs.InstallationResuming)
			{
				// First() throws when resuming without any WizardState in UserPrefs.Metadata.
				var state = (WizardState)UserPrefs.Metadata.Where(metadata => metadata is WizardState).First();

				foreach (var page in Pages)
				{
					// A page stays enabled only if its assembly-qualified type name was saved in
					// the state, so a renamed page type would come back disabled.
					page.Enabled = state.Pages.Contains(page.GetType().AssemblyQualifiedName);

					if (page is ProgressPageViewModel)
					{
						CurrentPage = page;
					}
				}
			}

			// Runs on both the fresh and the resumed path, after CurrentPage may have been
			// changed.
			RefreshPage();
		}

		protected override void GoToPreWizardState()
		{
			Visible = System.Windows.Visibility.Hidden;
			MetaInstallerApplication.ReleaseSingleInstanceMutex();

			// On first use, the new auto-run view model becomes visible only when it reports
			// ready, and Dispatcher.Invoke applies that on the window's dispatcher thread. Later
			// calls show the existing window's view model at once, casting its DataContext.
			if (MetaInstallerWpfApplication.AutoRunWindow == null)
			{
				var viewModel = new UserCredentialAutoRunViewModel(this);

				MetaInstallerWpfApplication.AutoRunWindow = new AutorunWindow(viewModel);
				viewModel.AutoRunReadyEventHandler += delegate (bool ready)
				{
					if (ready && MetaInstallerWpfApplication.AutoRunWindow.Dispatcher != null)
					{
						MetaInstallerWpfApplication.AutoRunWindow.Dispatcher.Invoke(new Action(() =>
						{
							viewModel.Visible = System.Windows.Visibility.Visible;
						}));
					}
				};
			}
			else
			{
				((UserCredentialAutoRunViewModel)MetaInstallerWpfApplication.AutoRunWindow.DataContext).Visible = System.Windows.Visibility.Visible;
			}
		}
	}
}

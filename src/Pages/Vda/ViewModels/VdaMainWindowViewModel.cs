/*
 * Main window model for the VDA wizard, which builds the fixed page sequence and controls entry
 * into the wizard and the way out of it. On a resumed install, Initialize turns on only the pages
 * listed in the saved wizard state and jumps to the progress page. GoToPreWizardState hides the
 * wizard and shows the autorun window, creating it on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Pages.Common.Views;

using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.WizardFramework;
using Microsoft.Practices.Unity;

namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
	public class VdaMainWindowViewModel : MainWindowViewModel
	{
		private VdaDataModel _dataModel;
		private readonly DoInstall _installAction;

		/// <summary>
		/// A null installAction falls back to the installation manager's DoAction.
		/// </summary>
		public VdaMainWindowViewModel(IUnityContainer container, VdaDataModel dataModel, DoInstall installAction, string shortApplicationNameWithVersion)
			: base(container, shortApplicationNameWithVersion)
		{
			if (dataModel == null) throw new ArgumentNullException("dataModel");
            _dataModel = dataModel;
			_installAction = installAction ?? new DoInstall(InstallationEnvironment.Manager.DoAction);

			base.ExitAction = CoreUtilities.ExitAction;
		}

		/// <summary>
		/// List order is the page order; the progress page also gets the page collection and the
		/// install action.
		/// </summary>
		protected override IEnumerable<WizardPage> CreatePages()
		{
			return new List<WizardPage>
					{
						new EnvironmentPageViewModel(this, _dataModel),
						new ComponentPageViewModel(this, _dataModel),
						new VdaOptionalComponentPageViewModel(this, _dataModel),
						new PortPageViewModel(this, _dataModel),
						new VdaControllerPageViewModel(this, _dataModel),
						new VdaRendezvousPageViewModel(this, _dataModel), new VdaFeaturesPageViewModel(this, _dataModel),
						 new FirewallPageViewModel(this, _dataModel),
						new VdaSummaryPageViewModel(this, _dataModel),
						new ProgressPageViewModel(this, _dataModel, Pages, _installAction), new CeipPageViewModel(this, _dataModel),
						new FinishedPageViewModel(this, _dataModel)
					};
		}
		
		public override void Initialize()
		{
			base.Initialize();

			if (InstallationEnvironment.UserPrefs.InstallationResuming)
			{
				// First throws if the saved metadata holds no WizardState.
				WizardState wizState = (WizardState)InstallationEnvironment.UserPrefs.Metadata.Where(metadata => metadata is WizardState).First();
				foreach (WizardPage wizardPage in Pages)
				{
					// Pages are matched by assembly-qualified type name, so a page type missing
					// from the saved state is disabled.
					wizardPage.Enabled = wizState.Pages.Contains(wizardPage.GetType().AssemblyQualifiedName);

					if (wizardPage is ProgressPageViewModel)
					{
						CurrentPage = wizardPage;
					}
				}
			}

			// RefreshPage is called only when at least one page exists.
			if (Pages.Count > 0)
			{
				RefreshPage();
			}

		}

		protected override void GoToPreWizardState()
		{
			Visible = Visibility.Hidden;
			// The single-instance mutex is released when the wizard is hidden.
			MetaInstallerApplication.ReleaseSingleInstanceMutex();

			if (MetaInstallerWpfApplication.AutoRunWindow == null)
			{
				VdaAutoRunViewModel viewModel = new VdaAutoRunViewModel(this);
				MetaInstallerWpfApplication.AutoRunWindow = new AutorunWindow(viewModel);
				// The window is shown only when the ready event passes true, and the change is
				// made through its dispatcher.
				viewModel.AutoRunReadyEventHandler += b =>
				{
					if (b && MetaInstallerWpfApplication.AutoRunWindow.Dispatcher != null)
					{
						MetaInstallerWpfApplication.AutoRunWindow.Dispatcher.Invoke(() => { viewModel.Visible = Visibility.Visible; });
					}
				};
			}
			else
			{
				((VdaAutoRunViewModel)MetaInstallerWpfApplication.AutoRunWindow.DataContext).Visible = Visibility.Visible;
			}
		}
	}
}

/*
 * Builds an ordered pre-upgrade checklist each time the page is activated and keeps Next disabled
 * until the user ticks ReadyToContinue. The first step depends on the license server's SA date
 * check, and extra StoreFront and SPA steps are added only when those component groups are
 * installed. The page appears only for an upgrade that is not being resumed, and its two commands
 * open or copy the same documentation target.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Obrotro.MetaInstaller.Server.ComponentGroups;
using Obrotro.MetaInstaller.SPA.ComponentGroups;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.WizardFramework;

namespace Obrotro.MetaInstaller.UI.Pages.Server.ViewModels
{
    /// <summary>
    /// The pre-upgrade checklist: what to do before the Delivery Controller is upgraded.
    /// Next is enabled once the user has ticked that they are ready to continue.
    /// </summary>
    public class UpgradePageViewModel : ServerPageViewModel
    {
        /// <summary>
        /// Backing list of Steps, written only by BuildSteps; the read-only wrapper passes each
        /// Clear and Add on to the view.
        /// </summary>
        private readonly ObservableCollection<string> _steps;
        private bool _readyToContinue;

        public UpgradePageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.UpgradePage_PageTitle;
            NavigationTitle = PageStrings.UpgradePage_NavigationTitle;

            _steps = new ObservableCollection<string>();
            Steps = new ReadOnlyObservableCollection<string>(_steps);

            DetailsCommand = new SimpleParameterCommand(o => CoreUtilities.OpenUrl(PageStrings.UpgradePage_Target));
            CopyLinkCommand = new SimpleParameterCommand(o => CopyLink());

            // Starts disabled; the handler registered next copies ReadyToContinue into
            // NextButtonEnabled after every change of that property.
            NextButtonEnabled = false;
            RegisterOnPropertyChangedHandler(() => ReadyToContinue, () => { NextButtonEnabled = ReadyToContinue; });
        }

        /// <summary>
        /// The checklist shown to the user, in order.
        /// </summary>
        public ReadOnlyObservableCollection<string> Steps { get; private set; }

        /// <summary>
        /// The user confirms that the checklist is done.
        /// </summary>
        public bool ReadyToContinue
        {
            get { return _readyToContinue; }
            set { OnPropertyChanged(ref _readyToContinue, value, () => ReadyToContinue); }
        }

        /// <summary>
        /// Opens the upgrade documentation.
        /// </summary>
        public ICommand DetailsCommand { get; private set; }

        /// <summary>
        /// Copies the address of the upgrade documentation, for machines without a browser.
        /// </summary>
        public ICommand CopyLinkCommand { get; private set; }

        public override bool GetPageState()
        {
            // Skipped on a fresh install and when setup resumes after a restart.
            return InstallationEnvironment.Upgrading && !InstallationEnvironment.UserPrefs.InstallationResuming;
        }

        public override Result PageActivate(WizardOperation action)
        {
            // Rebuilt before the base activation on every visit, so the list reflects the current
            // license server data and installed groups.
            BuildSteps();
            return base.PageActivate(action);
        }

        private void BuildSteps()
        {
            // Without this, going Back and then Next again would append a second copy of every
            // step.
            _steps.Clear();

            var licenseServerData = InstallationEnvironment.LicenseServerData;
            // A null LicenseServerData gives the ordinary first step, as does a compatible SA
            // date.
            _steps.Add(licenseServerData != null && licenseServerData.SADateIncompatible ? PageStrings.UpgradePage_Step1_NoSA : PageStrings.UpgradePage_Step1);

            _steps.Add(PageStrings.UpgradePage_Step2);
            // The optional steps sit right after Step2, so the list has 9 steps with neither group
            // installed and 11 with both.
            if (IsInstalled(BaseDataModel.GetComponentViewModel<StoreFrontComponentGroup>()))
            {
                _steps.Add(PageStrings.UpgradePage_Step2_StoreFront);
            }
            if (IsInstalled(BaseDataModel.GetComponentViewModel<SPABrokerComponentGroup>()))
            {
                _steps.Add(PageStrings.UpgradePage_Step2_SPA);
            }

            _steps.Add(PageStrings.UpgradePage_Step3);
            _steps.Add(PageStrings.UpgradePage_Step4);
            _steps.Add(PageStrings.UpgradePage_Step5);
            _steps.Add(PageStrings.UpgradePage_Step6);
            _steps.Add(PageStrings.UpgradePage_Step7);
            _steps.Add(PageStrings.UpgradePage_Step8);
            _steps.Add(PageStrings.UpgradePage_Step9);
        }

        private static bool IsInstalled(ComponentGroupViewModel componentGroupViewModel)
        {
            // A missing view model counts as not installed; any status other than NotInstalled
            // counts as installed.
            return componentGroupViewModel != null
                && componentGroupViewModel.ComponentGroup.InstallationStatus(false) != InstallState.NotInstalled;
        }

        private static void CopyLink()
        {
            // A clipboard failure is only logged, so the command never throws into the page.
            try
            {
                System.Windows.Forms.Clipboard.SetText(PageStrings.UpgradePage_Target);
            }
            catch (Exception ex)
            {
                Log.TraceErr("Could not copy the upgrade documentation link to the clipboard: {0}", ex.Message);
            }
        }
    }
}

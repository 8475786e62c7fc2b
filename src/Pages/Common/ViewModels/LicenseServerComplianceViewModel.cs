/*
 * Drives a wizard page where the user picks one license server telemetry option: call home, CEIP
 * or neither. The three checked properties act like radio buttons, and the page's own
 * PropertyChanged handler copies whichever one becomes true into
 * InstallationEnvironment.UserPrefs.LicenseServerTelemetryData. When the license server component
 * reports an upgrade with a readable earlier configuration, the choice is hidden, explanatory text
 * is shown and Next is enabled at once. Otherwise Next stays disabled until a choice is made. On
 * Next after a successful installation, PageValidate configures the license server component with
 * the installer's context.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Obrotro.Console.Common;
using Obrotro.MetaInstaller.Server.Components;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.WizardFramework;
using Obrotro.MetaInstaller.Server.ComponentGroups;
using System.ComponentModel;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public sealed class LicenseServerComplianceViewModel : BasePageViewModel
    {
        /// <summary>
        /// Backing fields for the three exclusive telemetry choices. All start false. Setting one
        /// to true clears the other two, so at most one is ever true.
        /// </summary>
        private bool _callHomeChecked;
        private bool _ceipChecked;
        private bool _neitherChecked;
        private LicenseServerComponent _lsComponent;
        private ComponentGroupViewModel _licenseServerVM;
        /// <summary>
        /// After construction these two are opposites: either the option group or the explanatory
        /// text is shown, not both.
        /// </summary>
        private bool _lsVisible = false;
        private bool _textVisible = false;

        public ComponentGroupViewModel LicenseServerVM 
        {
            get { return _licenseServerVM; }
        }

        public bool LSVisible
        {
            get { return _lsVisible; }
            set
            {
                OnPropertyChanged(ref _lsVisible, value, () => LSVisible);
            }
        }
        public bool TextVisible
        {
            get { return _textVisible; }
            set
            {
                OnPropertyChanged(ref _textVisible, value, () => TextVisible);
            }
        }

        public LicenseServerComplianceViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.LicenseServerTelemetryPage_Title;
            NavigationTitle = PageStrings.LicenseServerTelemetryPage_NavigationTitle;
            // The page listens to its own change events so that a telemetry choice reaches the
            // user preferences; see LicenseServerViewModelPropertyChanged.
            PropertyChanged += LicenseServerViewModelPropertyChanged;

            NextButtonEnabled = true;
            BackButtonEnabled = false;

            // An upgrade whose earlier configuration can be read skips the choice. The option
            // group is hidden, the text is shown and Next stays enabled.
            if (CheckLSUpgrading())
            {
                // page already done in a previous configuration
                Log.TraceMsg("LicenseServerTelemetry page not enabled - previous configuration is already set.");
                GetLSComponent().IsConfigured();
                // The fields are written directly here, bypassing the setters' change
                // notification.
                _lsVisible = false;
                _textVisible = true;
                NextButtonEnabled = true;
            }
            else
            {
                // Next stays disabled until one of the three checked setters runs, because each of
                // them enables it.
                this.NextButtonEnabled = false;
                _lsVisible = true;
                _textVisible = false;
            }

            _licenseServerVM = BaseDataModel.GetComponentViewModel<LicenseServerComponentGroup>();
            if (_licenseServerVM != null)
            {
                // The page is enabled only when the license server group is selected and the mode
                // is a fresh install or an upgrade. The handler registered next recomputes this
                // whenever the selection changes.
                Enabled = LicenseServerVM.IsSelected && GetPageState();
                RegisterOnPropertyChangedHandler(() => LicenseServerVM.IsSelected, LicenseServerSelectionChanged);
            }
            else
            {
                Log.TraceMsg("LicenseServerTelemetry page not enabled - component group is null.");
                Enabled = false;
            }
        }

        private LicenseServerComponent GetLSComponent()
        {
            // The component is looked up again on every call and cached in _lsComponent, which
            // PageValidate reads. A null result is logged and returned unchanged.
            _lsComponent = InstallationEnvironment.Manager.GetComponent
                                       (typeof(LicenseServerComponent)) as LicenseServerComponent;
            if (_lsComponent == null)
            {
                Log.TraceErr("LicenseServerComplianceViewModel: ls component has been not initialized yet ");
            }
            return _lsComponent;
        }

        public bool CheckLSUpgrading()
        {
            // Short-circuits on a missing component, so LicenseServerUpgrading and GetConfig run
            // only on a non-null instance. Each GetLSComponent call repeats the lookup.
            return GetLSComponent() != null && GetLSComponent().LicenseServerUpgrading && GetLSComponent().GetConfig();
        }


        public override bool GetPageState()
        {
            // True for a fresh install or any upgrade; in every other mode the page stays
            // disabled.
            return InstallationEnvironment.InstallationMode == InstallMode.Install || 
                InstallationEnvironment.Upgrading;
        }

        private void LicenseServerViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The case labels must match the property names exactly. Only a change to true writes
            // the preference, so an option cleared as a side effect of picking another does not
            // overwrite the new choice.
            switch (e.PropertyName)
            {
                case "CallHomeChecked":
                    if (CallHomeChecked)
                    {
                        InstallationEnvironment.UserPrefs.LicenseServerTelemetryData = LicenseServerTelemetryData.CallHome;
                    }
                    break;
                case "CeipChecked":
                    if (CeipChecked)
                    {
                        InstallationEnvironment.UserPrefs.LicenseServerTelemetryData = LicenseServerTelemetryData.CEIP;
                    }
                    break;
                case "NeitherChecked":
                    if (NeitherChecked)
                    {
                        InstallationEnvironment.UserPrefs.LicenseServerTelemetryData = LicenseServerTelemetryData.None;
                    }
                    break;
                default:
                    break;
            }

        }

        public bool CallHomeChecked
        {

            get { return _callHomeChecked; }
            set
            {
                // Any assignment, even false, enables Next. The "other && !value" pattern clears
                // the other two only on true. For example, with CEIP true, assigning true here
                // gives true && false, which is false. Assigning false leaves both others
                // unchanged.
                this.NextButtonEnabled = true;
                OnPropertyChanged<bool>(ref _callHomeChecked, value, () => CallHomeChecked);
                OnPropertyChanged<bool>(ref _ceipChecked, _ceipChecked && !value, () => CeipChecked);
                OnPropertyChanged<bool>(ref _neitherChecked, _neitherChecked && !value, () => NeitherChecked);
            }
        }

        public bool CeipChecked
        {
            get { return _ceipChecked; }
            set
            {
                this.NextButtonEnabled = true;
                OnPropertyChanged<bool>(ref _ceipChecked, value, () => CeipChecked);
                OnPropertyChanged<bool>(ref _callHomeChecked, _callHomeChecked && !value, () => CallHomeChecked);
                OnPropertyChanged<bool>(ref _neitherChecked, _neitherChecked && !value, () => NeitherChecked);
            }
        }

        public bool NeitherChecked
        {
            get { return _neitherChecked; }
            set
            {
                this.NextButtonEnabled = true;
                // Here the other two are cleared before this value is stored. Because the handler
                // writes only on true, the final preference is still None.
                OnPropertyChanged<bool>(ref _ceipChecked, _ceipChecked && !value, () => CeipChecked);
                OnPropertyChanged<bool>(ref _callHomeChecked, _callHomeChecked && !value, () => CallHomeChecked);
                OnPropertyChanged<bool>(ref _neitherChecked, value, () => NeitherChecked);
            }
        }

        /// <summary>
        /// This method causes the page to update its state and/or jump forward if appropriate.
        /// </summary>
        /// <param name="action">Either backwards or forwards.</param>
        /// <returns>Always returns Result.Next.</returns>
        public override Result PageActivate(WizardOperation action)
        {
            var result = this.BaseDataModel.Result;
            // After a failed or rolled-back installation this page is skipped. Activation still
            // completes and Next is returned.
            if ((result == InstallResult.Failed) || (result == InstallResult.RollBackRequired))
            {
                Log.TraceMsg("License Server Installed has failed. Jumping to next page");
                this.JumpToNextPage();
            }
            else
            {
                Log.TraceMsg("Installation successful proceeding to activate the LS telemetry page");
            }

            // send events
            base.PageActivate(action);
            UI.Common.Commands.SimpleParameterCommand.InvalidateRequerySuggested();

            return Result.Next;
        }

        /// <summary>
        /// This method configures the license server when navigating forwards after a successful installation.
        /// </summary>
        /// <param name="action">Either forward or backward.</param>
        /// <returns>Always returns Result.Next.</returns>
        public override Result PageValidate(WizardOperation action)
        {
            // Configuration runs only when moving forward after a successful installation. Back,
            // or any other result, leaves the component untouched.
            if ((action == WizardOperation.Next) &&
                (BaseDataModel.Result == Obrotro.MetaInstaller.InstallResult.Success))
            {
                // This call refreshes _lsComponent before the next line uses the field.
                GetLSComponent().IsConfigured();
                _lsComponent.Configure(InstallationEnvironment.Manager.InstallContext);
            }
            base.PageValidate(action);
            return Result.Next;
        }

        private void LicenseServerSelectionChanged()
        {
            // Same rule as in the constructor, re-evaluated on each selection change of the
            // license server group.
            Enabled = LicenseServerVM.IsSelected && GetPageState();
        }
    }
}

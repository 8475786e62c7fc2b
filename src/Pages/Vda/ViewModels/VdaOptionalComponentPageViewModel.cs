/*
 * Builds and drives the wizard page where optional VDA components are chosen, and turns the
 * choices into the component list that gets installed. The constructor builds the option list
 * once. Each option is then listed, forced on because it is already installed, or left out because
 * it cannot be installed here. Each time the page is shown, PageActivate sets the title and, when
 * the environment mode has changed, resets the selections to defaults for that mode. PageValidate
 * rewrites the optional members of the first ThinClient component group from the UserPrefs flags.
 * Options and the last-seen mode are held in static members, so every instance of the page shares
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using Obrotro.MetaInstaller;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.Vda;
using Obrotro.MetaInstaller.WizardFramework;
using UplComponent = Obrotro.MetaInstaller.Vda.Components.UplComponent;
using Obrotro.MetaInstaller.Properties;
using Obrotro.MetaInstaller.Vda.Components;

namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    /// <summary>
    /// Each option's selection is held in two places, the OptionViewModel.IsSelected flag and a
    /// matching InstallationEnvironment.UserPrefs flag, and most writes below set both at once
    /// through a chained assignment.
    /// </summary>
    public sealed class VdaOptionalComponentPageViewModel : OptionalComponentPageViewModel
    {
        /// <summary>
        /// Static option view models are reassigned on every construction, so the latest page
        /// instance owns them; _aPPvComponent and _uplComponent are only assigned on virtual
        /// machines and otherwise keep whatever an earlier construction left, null at first.
        /// </summary>
        static OptionViewModel _aPPvComponent;

        static OptionViewModel _upmComponent;
        static OptionViewModel _upmVdaPluginComponent;
        static OptionViewModel _mcsIoComponent;
        static OptionViewModel _vusuaComponent;
        static OptionViewModel _uplComponent;
        static OptionViewModel _rendezvousV2Component;
        static OptionViewModel _ctxBackupComponent;

        /// <summary>
        /// Environment mode seen when the page was last activated; stays null until the first
        /// PageActivate finishes, and PageActivate compares against it to detect a mode switch.
        /// </summary>
        private static VdaEnvironment? PreviouslySelectedEnvMode { get; set; }
        
        /// <summary>
        /// True on the first activation (no mode recorded yet) or when the mode differs from the
        /// recorded one; for example, with null stored it is true, and after PageActivate stores
        /// MachineCreationServices, a later visit in that same mode gives false.
        /// </summary>
        private static bool IsNewEnvironmentMode => !(PreviouslySelectedEnvMode.HasValue &&
                                                 PreviouslySelectedEnvMode == InstallationEnvironment.UserPrefs.VdaEnvironmentMode);

        /// <summary>
        /// The option list is built statically before the base constructor runs, because the base
        /// type receives it as a constructor argument.
        /// </summary>
        public VdaOptionalComponentPageViewModel(MainWindowViewModel mainWindowViewModel, VdaDataModel dataModel)
            : base(mainWindowViewModel, dataModel, CreateListOfOptions(dataModel))
        {
            // Page state is computed once here, after the base constructor has stored the options,
            // so GetPageState can inspect ListOfOptions.
            Enabled = GetPageState();
        }

        /// <summary>
        /// Each component follows the same three-way rule: if some version is already installed,
        /// its UserPrefs flag is forced true and it is not listed, so the user cannot deselect it;
        /// else if it can be installed here, it is listed; otherwise it is neither listed nor
        /// flagged. The view model is created in every case, even when it ends up unlisted.
        /// </summary>
        static IEnumerable<OptionViewModel> CreateListOfOptions(VdaDataModel dataModel)
        {
            var optionsList = new List<OptionViewModel>();

            // The lambda binds the option to the data model's selection property; only this option
            // takes its initial selection from a saved UserPrefs value.
            _rendezvousV2Component = new OptionViewModel(() => dataModel.SelectRendezvousV2Component,
                NonLocalizedResources.OptionalComponentVdaPage_RendezvousV2Description,
                PageStrings.OptionalComponentVdaPage_RendezvousV2Title,
                dataModel,
                isSelected: InstallationEnvironment.UserPrefs.OptionalComponentRendezvousV2)
            {
                MoreInfoViewModel = new MoreInfoViewModel(PageStrings.RendezvousV2Info_Text, "", "")
            };
            // The manager is asked for the component instance by type; AVersionIsInstalled is
            // checked first, so an installed component wins over the installability check.
            var rendezvousV2Component = InstallationEnvironment.Manager.GetComponent(typeof(RendezvousV2Component));
            if (rendezvousV2Component.AVersionIsInstalled)
            {
                InstallationEnvironment.UserPrefs.OptionalComponentRendezvousV2 = true;
            }
            else if(rendezvousV2Component.CanInstallOnThisMachine())
            {
                optionsList.Add(_rendezvousV2Component);
            }

            // Upgrade agent option, built with a More Info panel; it follows the same installed,
            // installable or hidden rule as the rest.
            _vusuaComponent = new OptionViewModel(() => dataModel.SelectOptionalVdaUpgradeAgentComponent,
                NonLocalizedResources.OptionalComponentVdaPage_OptionalVdaUpgradeAgentComponentDescription,
                PageStrings.OptionalComponentVdaPage_OptionalVdaUpgradeAgentComponentTitle,
                dataModel)
            {
                MoreInfoViewModel = new MoreInfoViewModel(PageStrings.OptionalComponentVdaPage_OptionalVdaUpgradeAgentComponentMoreInfoText, "", "")
            };
            var vusuaComponent = InstallationEnvironment.Manager.GetComponent(typeof(VdaUpgradeAgentComponent));
            if (vusuaComponent.AVersionIsInstalled)
            {
                InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent = true;
            }
            else if (vusuaComponent.CanInstallOnThisMachine())
            {
                optionsList.Add(_vusuaComponent);
            }

            // The backup title depends on the OS kind: the workstation title by default, replaced
            // by the server title when CoreUtilities reports a server VDA OS.
            var ctxBackupTitle = PageStrings.OptionalComponentVdaPage_CtxBackupTitleWorkStation;
            if (CoreUtilities.IsVdaServerOS)
            {
                ctxBackupTitle = PageStrings.OptionalComponentVdaPage_CtxBackupTitleServer;
            }
            _ctxBackupComponent = new OptionViewModel(() => dataModel.SelectCtxBackupComponent,
                NonLocalizedResources.OptionalComponentVdaPage_CtxBackupDescription,
                ctxBackupTitle,
                dataModel);
            // Unlike most of the options, the backup option has no More Info panel, so its
            // MoreInfoViewModel is never set here.
            var ctxBackupComponent = InstallationEnvironment.Manager.GetComponent(typeof(CtxBackupComponent));
            if (ctxBackupComponent.AVersionIsInstalled)
            {
                InstallationEnvironment.UserPrefs.OptionalComponentCtxBackup = true;
            }
            else if (ctxBackupComponent.CanInstallOnThisMachine())
            {
                optionsList.Add(_ctxBackupComponent);
            }

            // UPM option; PageActivate later preselects it and its plugin for
            // MachineCreationServices and Standard modes.
            _upmComponent = new OptionViewModel(() => dataModel.SelectUpmComponent,
                NonLocalizedResources.OptionalComponentVdaPage_UpmDescription,
                PageStrings.OptionalComponentVdaPage_UpmTitle,
                dataModel)
            {
                MoreInfoViewModel = new MoreInfoViewModel(PageStrings.UpmInfo_Text, "", "")
            };
            var upmComponent = InstallationEnvironment.Manager.GetComponent(typeof(UpmComponent));
            if (upmComponent.AVersionIsInstalled)
            {
                InstallationEnvironment.UserPrefs.OptionalComponentUpmComponent = true;
            }
            else if (upmComponent.CanInstallOnThisMachine())
            {
                optionsList.Add(_upmComponent);
            }

            _upmVdaPluginComponent = new OptionViewModel(() => dataModel.SelectUpmVdaPluginComponent,
                NonLocalizedResources.OptionalComponentVdaPage_UpmVdaPluginDescription,
                PageStrings.OptionalComponentVdaPage_UpmVdaPluginTitle,
                dataModel);
            // The UPM plugin option is created without a More Info panel, which is why
            // PageValidate checks its MoreInfoViewModel for null.
            var upmVdaPluginComponent = InstallationEnvironment.Manager.GetComponent(typeof(UpmVdaPluginComponent));
            if (upmVdaPluginComponent.AVersionIsInstalled)
            {
                InstallationEnvironment.UserPrefs.OptionalComponentUpmVdaPluginComponent = true;
            }
            else if (upmVdaPluginComponent.CanInstallOnThisMachine())
            {
                optionsList.Add(_upmVdaPluginComponent);
            }

            _mcsIoComponent = new OptionViewModel(() => dataModel.SelectMcsIoComponent,
                NonLocalizedResources.OptionalComponentVdaPage_McsIoDescription,
                PageStrings.OptionalComponentVdaPage_McsIoTitle,
                dataModel);
            // For MCS IO the installability test is a static property on McsIoComponent rather
            // than the instance's CanInstallOnThisMachine call.
            var mcsIoComponent = InstallationEnvironment.Manager.GetComponent(typeof(McsIoComponent));
            if (mcsIoComponent.AVersionIsInstalled)
            {
                InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent = true;
            }
            else if (McsIoComponent.IsInstallableOnThisMachine)
            {
                optionsList.Add(_mcsIoComponent);
            }

            // UPL and App-V options are only offered when UserPrefs reports a virtual machine; on
            // other machines their static fields are not reassigned.
            if (InstallationEnvironment.UserPrefs.IsVirtualMachine)
            {
                var uplComponent = InstallationEnvironment.Manager.GetComponent(typeof(UplComponent));
                // UPL is marked as not deprecated explicitly, and, like MCS IO, its installability
                // comes from a static property on the component type.
                _uplComponent = new OptionViewModel(() => dataModel.SelectUplComponent,
                    NonLocalizedResources.OptionalComponentVdaPage_UPLDescription,
                    PageStrings.OptionalComponentVdaPage_UPLTitle,
                    dataModel)
                {
                    MoreInfoViewModel = new MoreInfoViewModel(PageStrings.UPLInfo_Text, "", ""),
                    IsDeprecated = false
                };
                if (uplComponent.AVersionIsInstalled)
                {
                    InstallationEnvironment.UserPrefs.OptionalComponentUplComponent = true;
                }
                else if (UplComponent.IsInstallableOnThisMachine)
                {
                    optionsList.Add(_uplComponent);
                }
            }
            
            // Second virtual-machine-only block, for App-V; the order of the Add calls here is the
            // order the options appear in the list.
            if (InstallationEnvironment.UserPrefs.IsVirtualMachine)
            {
                _aPPvComponent = new OptionViewModel(() => dataModel.SelectAppVComponent,
                    NonLocalizedResources.OptionalComponentVdaPage_AppVDescription,
                    PageStrings.OptionalComponentVdaPage_AppVTitle,
                    dataModel)
                {
                    MoreInfoViewModel = new MoreInfoViewModel(PageStrings.AppVInfo_Text, "", "")
                };
                var appVComponent = InstallationEnvironment.Manager.GetComponent(typeof(APPvComponent));
                if (appVComponent.AVersionIsInstalled)
                {
                    InstallationEnvironment.UserPrefs.OptionalComponentAPPvComponent = true;
                }
                else if (appVComponent.CanInstallOnThisMachine())
                {
                    optionsList.Add(_aPPvComponent);
                }
            }
            // May be empty when every component is either installed already or not installable;
            // GetPageState then disables the page.
            return optionsList;
        }

        /// <summary>
        /// The page is enabled only when the base allows it, the run is neither an uninstall nor a
        /// repair, at least one option is enabled or selected, and the ICA management component can
        /// be installed on this machine.
        /// </summary>
        public override bool GetPageState()
        {
            // Start from the base page state and only ever narrow it: each later step can turn
            // true into false but never false into true.
            var isEnabled = base.GetPageState();
            //for any uninstall / repair operations, all optional components are disabled
            if (InstallationEnvironment.InstallationMode == InstallMode.Uninstall ||
                InstallationEnvironment.InstallationMode == InstallMode.Repair)
            {
                // Forcing false here cannot be undone by the checks below, since they combine with
                // a logical AND.
                isEnabled = false;
            }

            //if list if options is not empty, check if atleast one option is displayed or selected. VDA Interface only
            if (ListOfOptions != null)
            {
                // Example: three listed options all disabled and none selected gives false for
                // both, so the page is disabled even in a fresh install.
                var anyOptionVisble = ListOfOptions.Any(option => option.Enabled);
                var anyOptionSelected = ListOfOptions.Any(option => option.IsSelected);
             
                // Short-circuit: if isEnabled is already false, the result stays false whatever
                // the options show.
                isEnabled = isEnabled && (anyOptionVisble || anyOptionSelected);
            }

            // Picks the workstation or server ICA management component by the
            // ServerVdaInstallation flag and views it as an InstallableComponent so
            // CanInstallOnThisMachine can be called.
            var icaManagementComponent = !Obrotro.MetaInstaller.Vda.Components.IcaManagementWS.ServerVdaInstallation
                ? InstallationEnvironment.Manager.GetComponent<IcaManagementWS>()
                        as InstallableComponent
                : InstallationEnvironment.Manager
                        .GetComponent<IcaManagementTS>()
                    as InstallableComponent;

            // The ICA component check is applied last, so a machine that cannot take it disables
            // the page regardless of the options.
            return isEnabled && icaManagementComponent.CanInstallOnThisMachine();
        }

        /// <summary>
        /// Reads IsNewEnvironmentMode several times before updating PreviouslySelectedEnvMode near
        /// the end; moving that update earlier would make every check here see an unchanged mode
        /// and skip the resets.
        /// </summary>
        public override Result PageActivate(WizardOperation action)
        {
            // Title selection: Standard and MachineCreationServices each have their own title; any
            // other mode falls through to default.
            switch (InstallationEnvironment.UserPrefs.VdaEnvironmentMode)
            {
                case VdaEnvironment.Standard:
                    PageTitle = PageStrings.OptionalComponentPage_PageTitle_Pvs;
                    break;
                case VdaEnvironment.MachineCreationServices:
                    PageTitle = PageStrings.OptionalComponentPage_PageTitle_Mcs;
                    break;
                default:
                    // For any other environment mode, a server VDA OS gets the brokered title and
                    // a workstation gets the remote title.
                    PageTitle = CoreUtilities.IsVdaServerOS
                        ? PageStrings.OptionalComponentPage_PageTitle_Brokered
                        : PageStrings.OptionalComponentPage_PageTitle_Remote;
                    break;
            }

            // Moving forward into the page after the environment mode changed, or on the first
            // activation, wipes every selection in both the view models and UserPrefs.
            if (action == WizardOperation.Forward && IsNewEnvironmentMode)
            {
                // Ensure all optional components are deselected when navigating back to environment selection page (i.e. signalling 'starting over')
                ClearAllOptionalComponents();
            }

            // Defaults are only applied on a fresh install, on non-Back navigation and when the
            // mode is new, so returning with Back or revisiting in the same mode keeps the user's
            // choices.
            if (!InstallationEnvironment.Upgrading && action != WizardOperation.Back && IsNewEnvironmentMode)
            {
                //when the user switches between PVS,MCS or BMS, optional components need to be set to their defaults
                ClearAllOptionalComponents();
                // Only the first group that is an Xds or Rds group is configured, because each
                // branch ends with break; groups of other types are skipped.
                foreach (var group in InstallationEnvironment.AvailableInstallationGroups)
                {
                    //thinclient multi session workstation os or thinclient single session
                    if (group is Obrotro.MetaInstaller.Vda.ComponentGroups.XdsComponentGroup)
                    {
                        // Within a group, defaults depend on the environment mode, and only
                        // options that exist and are Enabled are touched, so absent or disabled
                        // options keep their state.
                        if (InstallationEnvironment.UserPrefs.VdaEnvironmentMode == VdaEnvironment.MachineCreationServices)
                        {
                            // In MachineCreationServices mode, UPM and its plugin start selected,
                            // while MCS IO and the upgrade agent are shown but left unselected.
                            if (_upmComponent != null && _upmComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentUpmComponent = _upmComponent.IsSelected = true;
                            }

                            if (_upmVdaPluginComponent != null && _upmVdaPluginComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentUpmVdaPluginComponent = _upmVdaPluginComponent.IsSelected = true;
                            }

                            if (_mcsIoComponent != null && _mcsIoComponent.Enabled)
                            {
                                _mcsIoComponent.Visible = true;
                                InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent = _mcsIoComponent.IsSelected = false;
                            }

                            if (_vusuaComponent != null && _vusuaComponent.Enabled)
                            {
                                _vusuaComponent.Visible = true;
                                InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent = _vusuaComponent.IsSelected = false;
                            }
                        }
                        else if (InstallationEnvironment.UserPrefs.VdaEnvironmentMode == VdaEnvironment.Standard)
                        {
                            // Standard mode on this group: UPM and its plugin start selected, MCS
                            // IO is hidden, the upgrade agent is shown unselected, and
                            // RendezvousV2 and backup are deselected.
                            if (_upmComponent != null && _upmComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentUpmComponent = _upmComponent.IsSelected = true;
                            }

                            if (_upmVdaPluginComponent != null && _upmVdaPluginComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentUpmVdaPluginComponent = _upmVdaPluginComponent.IsSelected = true;
                            }

                            if (_mcsIoComponent != null && _mcsIoComponent.Enabled)
                            {
                                // This chained assignment hides the MCS IO option and stores the
                                // same false in its UserPrefs flag; IsSelected is not changed
                                // here.
                                InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent = _mcsIoComponent.Visible = false;
                            }

                            if (_vusuaComponent != null && _vusuaComponent.Enabled)
                            {
                                _vusuaComponent.Visible = true;
                                InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent = _vusuaComponent.IsSelected = false;
                            }

                            // RendezvousV2 and backup are reset only in this Standard branch of
                            // the Xds group; the other branches leave them as cleared earlier.
                            if (_rendezvousV2Component != null && _rendezvousV2Component.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentRendezvousV2 = _rendezvousV2Component.IsSelected = false;
                            }

                            if (_ctxBackupComponent != null && _ctxBackupComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentCtxBackup = _ctxBackupComponent.IsSelected = false;
                            }
                        }
                        else
                        {
                            // Any other mode: only MCS IO is hidden and the upgrade agent is shown
                            // unselected; UPM and its plugin keep the cleared state.
                            if (_mcsIoComponent != null && _mcsIoComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent = _mcsIoComponent.Visible = false;
                            }

                            if (_vusuaComponent != null && _vusuaComponent.Enabled)
                            {
                                _vusuaComponent.Visible = true;
                                InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent = _vusuaComponent.IsSelected = false;
                            }
                        }
                        // Leaves the loop after the first Xds group so later groups cannot
                        // override these defaults.
                        break;
                    }
                    //Server OS thinclient
                    else if (@group is Obrotro.MetaInstaller.Vda.ComponentGroups.RdsComponentGroup)
                    {
                        // Rds group: the MachineCreationServices defaults here are the same as for
                        // the Xds group.
                        if (InstallationEnvironment.UserPrefs.VdaEnvironmentMode == VdaEnvironment.MachineCreationServices)
                        {
                            if (_upmComponent != null && _upmComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentUpmComponent = _upmComponent.IsSelected = true;
                            }

                            if (_upmVdaPluginComponent != null && _upmVdaPluginComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentUpmVdaPluginComponent = _upmVdaPluginComponent.IsSelected = true;
                            }

                            if (_mcsIoComponent != null && _mcsIoComponent.Enabled)
                            {
                                _mcsIoComponent.Visible = true;
                                InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent = _mcsIoComponent.IsSelected = false;
                            }

                            if (_vusuaComponent != null && _vusuaComponent.Enabled)
                            {
                                _vusuaComponent.Visible = true;
                                InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent = _vusuaComponent.IsSelected = false;
                            }
                        }
                        else if (InstallationEnvironment.UserPrefs.VdaEnvironmentMode == VdaEnvironment.Standard)
                        {
                            // Standard mode on the Rds group differs from Xds: besides MCS IO, the
                            // upgrade agent is also hidden and its flag set false, and
                            // RendezvousV2 and backup are not touched.
                            if (_upmComponent != null && _upmComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentUpmComponent = _upmComponent.IsSelected = true;
                            }

                            if (_upmVdaPluginComponent != null && _upmVdaPluginComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentUpmVdaPluginComponent = _upmVdaPluginComponent.IsSelected = true;
                            }

                            if (_mcsIoComponent != null && _mcsIoComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent = _mcsIoComponent.Visible = false;
                            }

                            if (_vusuaComponent != null && _vusuaComponent.Enabled)
                            {
                                // Chained assignment: hides the upgrade agent option and writes
                                // false to its UserPrefs flag, leaving IsSelected as it was.
                                InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent = _vusuaComponent.Visible = false;
                            }
                        }
                        else
                        {
                            // Any other mode on the Rds group matches the Xds group: MCS IO hidden
                            // and the upgrade agent shown unselected.
                            if (_mcsIoComponent != null && _mcsIoComponent.Enabled)
                            {
                                InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent = _mcsIoComponent.Visible = false;
                            }

                            if (_vusuaComponent != null && _vusuaComponent.Enabled)
                            {
                                _vusuaComponent.Visible = true;
                                InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent = _vusuaComponent.IsSelected = false;
                            }
                        }
                        // Stops after the first Rds group, mirroring the Xds branch.
                        break;
                    }
                }
            }

            // During an upgrade to a new mode, an MCS IO driver that is already present is kept:
            // the option is selected and hidden so the user cannot drop it.
            if (InstallationEnvironment.Upgrading && action != WizardOperation.Back &&
                IsNewEnvironmentMode && MpsComponent.IsMcsIoDriverInstalled)
            {
                // The selection and the UserPrefs flag are set together, so PageValidate re-adds
                // MCS IO to the group.
                InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent = _mcsIoComponent.IsSelected = true;
                _mcsIoComponent.Visible = false;
            }

            // Recorded only after all the mode checks above, so the next activation compares
            // against the mode just handled.
            PreviouslySelectedEnvMode = InstallationEnvironment.UserPrefs.VdaEnvironmentMode;
            // The base activation runs after this page has set its title and selections, and its
            // return value is not used; this method always reports success.
            base.PageActivate(action);

            return Result.Success;
        }

        /// <summary>
        /// Resets the selection of every listed option and all eight UserPrefs flags. Flags of
        /// options that were never listed, such as components already installed, are also cleared,
        /// but PageValidate sets those again from AVersionIsInstalled.
        /// </summary>
        private void ClearAllOptionalComponents()
        {
            // Only options in ListOfOptions are deselected; static option view models that were
            // not listed keep their IsSelected value.
            foreach (var option in ListOfOptions)
            {
                option.IsSelected = false;
            }

            // The flags are cleared one by one and must track every optional component handled in
            // CreateListOfOptions and PageValidate; a flag missing here would survive a mode
            // switch.
            InstallationEnvironment.UserPrefs.OptionalComponentAPPvComponent = false;
            InstallationEnvironment.UserPrefs.OptionalComponentCtxBackup = false;
            InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent = false;
            InstallationEnvironment.UserPrefs.OptionalComponentRendezvousV2 = false;
            InstallationEnvironment.UserPrefs.OptionalComponentUplComponent = false;
            InstallationEnvironment.UserPrefs.OptionalComponentUpmComponent = false;
            InstallationEnvironment.UserPrefs.OptionalComponentUpmVdaPluginComponent = false;
            InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent = false;
        }

        /// <summary>
        /// Rebuilds the optional members of the first Xds or Rds group from the UserPrefs flags,
        /// then hides the More Info panels, refreshes prerequisites and defers to the base
        /// validation.
        /// </summary>
        public override Result PageValidate(WizardOperation action)
        {
            //Remove all possible optional components and then add them back, by doing so, only the latest selection is preserved.
            foreach (var group in InstallationEnvironment.AvailableInstallationGroups)
            {
                //ThinClient (multi-session) for Workstation OS
                if (@group is Obrotro.MetaInstaller.Vda.ComponentGroups.XdsComponentGroup)
                {
                    // Removing all optional components first means a component deselected since
                    // the last validation drops out, and one still chosen is added back once
                    // rather than piling up on repeated validation.
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (APPvComponent)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (UpmComponent)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (UpmVdaPluginComponent)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (McsIoComponent)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (VdaUpgradeAgentComponent)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (UplComponent)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof(RendezvousV2Component)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof(CtxBackupComponent)));

                    // A component is added when its flag is set or some version is already
                    // installed. An installed component's flag is forced true, so it stays in the
                    // group even if ClearAllOptionalComponents reset it.
                    if (InstallationEnvironment.UserPrefs.OptionalComponentAPPvComponent || InstallationEnvironment.Manager.GetComponent(typeof(APPvComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentAPPvComponent = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof(APPvComponent)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentUpmComponent || InstallationEnvironment.Manager.GetComponent(typeof(UpmComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentUpmComponent = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof(UpmComponent)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentUpmVdaPluginComponent || InstallationEnvironment.Manager.GetComponent(typeof(UpmVdaPluginComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentUpmVdaPluginComponent = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof(UpmVdaPluginComponent)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent || InstallationEnvironment.Manager.GetComponent(typeof(McsIoComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof(McsIoComponent)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent || InstallationEnvironment.Manager.GetComponent(typeof(VdaUpgradeAgentComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof(VdaUpgradeAgentComponent)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentUplComponent || InstallationEnvironment.Manager.GetComponent(typeof(UplComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentUplComponent = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof(UplComponent)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentRendezvousV2 || InstallationEnvironment.Manager.GetComponent(typeof(RendezvousV2Component)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentRendezvousV2 = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof(RendezvousV2Component)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentCtxBackup || InstallationEnvironment.Manager.GetComponent(typeof(CtxBackupComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentCtxBackup = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof(CtxBackupComponent)));
                    }
                    // Only the first Xds group is rewritten; the loop ends here.
                    break;
                }
                //ThinClient (multi-session) for Server OS
                else if (@group is Obrotro.MetaInstaller.Vda.ComponentGroups.RdsComponentGroup)
                {
                    // The Rds branch removes and re-adds seven components and does not touch
                    // UplComponent, so UPL membership in this group is left as it was.
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (APPvComponent)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (UpmComponent)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (UpmVdaPluginComponent)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (McsIoComponent)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (VdaUpgradeAgentComponent)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (RendezvousV2Component)));
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof (CtxBackupComponent)));

                    // Same rule as the Xds branch: a set flag or an installed version puts the
                    // component back and forces its flag true.
                    if (InstallationEnvironment.UserPrefs.OptionalComponentAPPvComponent || InstallationEnvironment.Manager.GetComponent(typeof (APPvComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentAPPvComponent = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof (APPvComponent)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentUpmComponent || InstallationEnvironment.Manager.GetComponent(typeof (UpmComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentUpmComponent = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof (UpmComponent)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentUpmVdaPluginComponent || InstallationEnvironment.Manager.GetComponent(typeof (UpmVdaPluginComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentUpmVdaPluginComponent = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof (UpmVdaPluginComponent)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent || InstallationEnvironment.Manager.GetComponent(typeof (McsIoComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentMcsIoComponent = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof (McsIoComponent)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent || InstallationEnvironment.Manager.GetComponent(typeof (VdaUpgradeAgentComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentVdaUpgradeAgentComponent = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof (VdaUpgradeAgentComponent)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentRendezvousV2 || InstallationEnvironment.Manager.GetComponent(typeof(RendezvousV2Component)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentRendezvousV2 = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof(RendezvousV2Component)));
                    }

                    if (InstallationEnvironment.UserPrefs.OptionalComponentCtxBackup || InstallationEnvironment.Manager.GetComponent(typeof(CtxBackupComponent)).AVersionIsInstalled)
                    {
                        InstallationEnvironment.UserPrefs.OptionalComponentCtxBackup = true;
                        group.Components.Add(InstallationEnvironment.Manager.GetComponent(typeof(CtxBackupComponent)));
                    }
                    // Only the first Rds group is rewritten; later groups are left unchanged.
                    break;
                }
            }

           // More Info panels are collapsed for App-V, UPM, the UPM plugin and UPL; the null
           // checks cover options never built, such as App-V and UPL off virtual machines, and the
           // UPM plugin, which has no panel.
           if (_aPPvComponent != null && _aPPvComponent.MoreInfoViewModel != null)
           {
             _aPPvComponent.MoreInfoViewModel.IsVisible = false;
           }
           if (_upmComponent != null && _upmComponent.MoreInfoViewModel != null)
           {
              _upmComponent.MoreInfoViewModel.IsVisible = false;
           }
           if (_upmVdaPluginComponent != null && _upmVdaPluginComponent.MoreInfoViewModel != null)
           {
              _upmVdaPluginComponent.MoreInfoViewModel.IsVisible = false;
           }
           if (_uplComponent != null && _uplComponent.MoreInfoViewModel != null)
           {
              _uplComponent.MoreInfoViewModel.IsVisible = false;
           }

            // Prerequisites are recomputed only after the group's component list is final, so they
            // reflect the latest selection.
            BaseDataModel.UpdatePrerequisiteList();
            // The base validation's result is returned unchanged, so it decides whether the wizard
            // may leave the page.
            return base.PageValidate(action);
        }
    }
}

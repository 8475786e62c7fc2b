/*
 * Builds and drives a wizard page with three server install options: SQL Express, Remote
 * Assistance and the new monitoring features. The static CreateListOfOptions runs first, as an
 * argument to the base constructor. It creates the three options and stores them, with the SQL and
 * Remote Assistance components, in static fields. The constructor body then sets each option's
 * visibility and default selection from the component groups, install mode and upgrade state. It
 * also registers handlers that recompute visibility whenever a group's selection changes.
 * PageValidate shows a one-time low-memory warning when moving on with the Controller selected,
 * and WizardCanceled records an analytics event if memory was found short.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller.Prerequisites;
using Obrotro.MetaInstaller.Server.ComponentGroups;
using Obrotro.MetaInstaller.Server.Components;
using Obrotro.MetaInstaller.SPA.ComponentGroups;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.WizardFramework;
using Microsoft.Practices.Unity;

namespace Obrotro.MetaInstaller.UI.Pages.Server.ViewModels
{
    /// <summary>
    /// The options live in static fields, so building a second instance replaces the options and
    /// components the first instance's handlers read.
    /// </summary>
    public sealed class ServerFeaturesPageViewModel : FeaturesPageViewModel
    {
        /// <summary>
        /// Assigned by CreateListOfOptions before the constructor body runs, so the constructor and
        /// handlers can use them without null checks.
        /// </summary>
        private static IInstallableComponent _sqlComponent;
        private static IInstallableComponent _raComponent;
        private static OptionViewModel _sqlOption;
        private static OptionViewModel _remoteAssistOption;
        private static OptionViewModel _monitoringNewFeatures;
        /// <summary>
        /// Becomes true only when the warning has actually been shown; with enough memory it stays
        /// false and the check runs again on every MoveNext.
        /// </summary>
        private bool _lowMemoryCheckAlreadyPerformed = false;
        /// <summary>
        /// Cached by the constructor and read again by ComponentGroupSelectionChanged.
        /// </summary>
        private static bool latestMonitoringServiceInstalled;
        private static bool latestDirectorInstalled;
        private string _pkgEventComponentName;
        /// <summary>
        /// Both stay zero until PageValidate runs the memory check, so WizardCanceled compares 0
        /// &lt; 0 and records nothing before then.
        /// </summary>
        private int _availablePhysicalMemory;
        private int _minimumMemoryRequired;

        public ComponentGroupViewModel ControllerGroup { get; private set; }

        public ComponentGroupViewModel DirectorGroup { get; private set; }

        public ComponentGroupViewModel SPABrokerGroup { get; private set; }

        /// <summary>
        /// Public, so callers can reset the flag and make the memory warning show again.
        /// </summary>
        public bool LowMemoryCheckAlreadyPerformed
        {
            get
            {
               return _lowMemoryCheckAlreadyPerformed;
            }

            set
            {
               _lowMemoryCheckAlreadyPerformed = value;
            }
        }

        public string PkgEventComponentName
        {
            get
            {
                return _pkgEventComponentName;
            }

            set
            {
                _pkgEventComponentName = value;
            }
        }

        public  int AvailablePhysicalMemory
        {
            get
            {
                return _availablePhysicalMemory;
            }

            set
            {
                _availablePhysicalMemory = value;
            }
        }

        public int MinimumMemoryRequired
        {
            get
            {
                return _minimumMemoryRequired;
            }

            set
            {
                _minimumMemoryRequired = value;
            }
        }

        /// <summary>
        /// A cast of the base model; the constructor is always given a ServerDataModel, so it holds
        /// for this page.
        /// </summary>
        public ServerDataModel ServerDataModel
        {
            get
            {
                return (ServerDataModel)BaseDataModel;
            }
        }

        /// <summary>
        /// The base call has already run CreateListOfOptions, so every static option field is set
        /// before the first line here. The InstallSql handler keeps the SQL checkbox in step when
        /// the data model changes from outside.
        /// </summary>
        public ServerFeaturesPageViewModel(MainWindowViewModel mainWindowViewModel, ServerDataModel dataModel)
            : base(mainWindowViewModel, dataModel, CreateListOfOptions(dataModel))
        {
            //if desultory keep up the state of sql option
            RegisterOnPropertyChangedHandler(() => ServerDataModel.InstallSql, () => _sqlOption.IsSelected = dataModel.InstallSql);
            //Get the installableComponentGroup viewModels
            ControllerGroup = BaseDataModel.GetComponentViewModel<BrokerServicesComponentGroup>();
            // Any of the three groups may be null; the code below treats null as the group being
            // absent from this install.
            DirectorGroup = BaseDataModel.GetComponentViewModel<DmcComponentGroup>();
            SPABrokerGroup = BaseDataModel.GetComponentViewModel<SPABrokerComponentGroup>();

            // Resets per-page memory-check state that PageValidate and WizardCanceled read.
            LowMemoryCheckAlreadyPerformed = false;
            AvailablePhysicalMemory = 0;
            MinimumMemoryRequired = 0;

            // With no Controller group, SQL is always shown and the SQL component is never read.
            // Otherwise SQL must not be installed, Controller or SPA Broker must be selected, and
            // the install must be Full and not an upgrade; for example, a selected Controller
            // during an upgrade gives false.
            _sqlOption.Visible = ControllerGroup == null ||
                                 (!_sqlComponent.AlreadyInstalled &&
                                 (ControllerGroup.IsSelected || SPABrokerGroup?.IsSelected == true) &&
                                 (InstallationEnvironment.InstallationMode == InstallMode.Full && !InstallationEnvironment.Upgrading));

            //Get the Director and Monitoring service components
            Obrotro.MetaInstaller.Server.Components.DMCComponent dmcComponent = InstallationEnvironment.Manager.GetComponent<Obrotro.MetaInstaller.Server.Components.DMCComponent>();
            // Both components are dereferenced below without null checks.
            MonitoringServiceComponent monitoringServiceComponent = InstallationEnvironment.Manager.GetComponent<MonitoringServiceComponent>();

            // Without Director, always show the Remote Assistance option.
            // If Remote Assistance is already installed or this is a supported Server Core, hide it.
            // In Upgrade mode, only show Remote Assistance Option if Director is being updated.
            // Otherwise show it when Director is selected for a full install.
            if (DirectorGroup == null)
            {
                _remoteAssistOption.Visible = true;
            }
            else if (_raComponent.AlreadyInstalled || CoreUtilities.IsServerCoreAndFeatureSupported)
            {
                _remoteAssistOption.Visible = false;
            }
            else if (InstallationEnvironment.Upgrading)
            {
                // Show RA only when Director is being Updated.
                _remoteAssistOption.Visible = InstallState.Incomplete == dmcComponent.InstallationStatus(false);
            }
            else
            {
                _remoteAssistOption.Visible = DirectorGroup.IsSelected && InstallMode.Full == InstallationEnvironment.InstallationMode;
            }

            // if latest Monitoring Service and Director already installed, don't show Install Monitoring new service features option
            latestMonitoringServiceInstalled = monitoringServiceComponent.IsLatestCRInstalled;
            // The monitoring option then shows if a new Monitoring Service is available and the
            // Controller is absent, or selected without the latest installed; the same test
            // applies to a new Director.
            latestDirectorInstalled = dmcComponent.IsLatestCRInstalled;

            //Get the Monitoring service option
            _monitoringNewFeatures.Visible = ((InstallationEnvironment.UserPrefs.IsNewMonitoringServiceAvailable && (ControllerGroup == null || (ControllerGroup.IsSelected && !latestMonitoringServiceInstalled))) ||
                                              (InstallationEnvironment.UserPrefs.IsNewDirectorAvailable && (DirectorGroup == null || (DirectorGroup.IsSelected && !latestDirectorInstalled)))); // irrespective of Obrotro cloud, mon service new feature option enabled with force user selection.

            // When upgrading a selected Controller, only show this feature if the database version
            // supports the independent monitoring install.
            if (ControllerGroup != null && ControllerGroup.IsSelected &&
                InstallationEnvironment.InstallationMode == InstallMode.Full && InstallationEnvironment.Upgrading)
            {
                // Any exception from the database version check hides the option rather than
                // failing page construction.
                try
                {
                    // Only a remote version newer than the local instance keeps the option
                    // visible; every other result hides it.
                    if (EnvTestHelper.IsDBVersionSupportedForIndependentMonitor() != EnvTestHelper.DBVersionResult.Remote_SP_GreaterThanLocalInst)
                    {
                        _monitoringNewFeatures.Visible = false;
                    }
                }
                catch
                {
                    _monitoringNewFeatures.Visible = false;
                }
            }

            // Records the final visibility of each option for diagnosing which options a user saw.
            Log.TraceMsg("The _sqlOption.Visible = {0}", _sqlOption.Visible);
            Log.TraceMsg("The _remoteAssistOption.Visible = {0}", _remoteAssistOption.Visible);
            Log.TraceMsg("The _monitoringNewFeatures.Visible = {0}", _monitoringNewFeatures.Visible);

            // Must come after the visibilities are set, because GetPageState checks whether any
            // option is visible.
            Enabled = GetPageState();
            Log.TraceMsg("The Enabled = {0}", Enabled);

            // Set the default values
            _sqlOption.IsSelected = Enabled && _sqlOption.Visible;
            // These replace the initial values read from user preferences in CreateListOfOptions:
            // an option starts checked only if the page is enabled and the option is shown.
            _remoteAssistOption.IsSelected = Enabled && _remoteAssistOption.Visible;
            // Checked if the user chose it before or either component already has its ACR version
            // installed, whatever the option's visibility.
            _monitoringNewFeatures.IsSelected = InstallationEnvironment.UserPrefs.InstallMonitorNewFeatures || monitoringServiceComponent.ACRVersionInstalled || dmcComponent.ACRVersionInstalled;
            // Locked when the latest Monitoring Service or Director is already present, so the
            // user cannot change the selection.
            _monitoringNewFeatures.Enabled = !(latestMonitoringServiceInstalled || latestDirectorInstalled);
            // The SQL option is built with ShowInSummary false; this option is listed in the
            // summary.
            _monitoringNewFeatures.ShowInSummary = true;

            //Register ComponentGroupSelection Changed
            if (ControllerGroup != null)
                RegisterOnPropertyChangedHandler(() => ControllerGroup.IsSelected, ComponentGroupSelectionChanged);
            // Handlers are registered only for groups that exist, and each reruns the visibility
            // logic below.
            if (SPABrokerGroup != null)
                RegisterOnPropertyChangedHandler(() => SPABrokerGroup.IsSelected, ComponentGroupSelectionChanged);
            if (DirectorGroup != null)
                RegisterOnPropertyChangedHandler(() => DirectorGroup.IsSelected, ComponentGroupSelectionChanged);
        }

        /// <summary>
        /// Unlike the constructor, a missing group counts as not selected here, install mode and
        /// upgrade state are not consulted, and the database version check is not repeated.
        /// </summary>
        private void ComponentGroupSelectionChanged()
        {
            //Only show SQL option if Controller is selected (and SQL is not already installed)
            _sqlOption.Visible = (ControllerGroup?.IsSelected == true || SPABrokerGroup?.IsSelected == true) && !_sqlComponent.AlreadyInstalled;

            // Remote Assistance needs Director selected, the component not installed, and not a
            // supported Server Core.
            _remoteAssistOption.Visible = DirectorGroup?.IsSelected == true && !_raComponent.AlreadyInstalled && !CoreUtilities.IsServerCoreAndFeatureSupported;

            _monitoringNewFeatures.Visible = (InstallationEnvironment.UserPrefs.IsNewMonitoringServiceAvailable && ControllerGroup?.IsSelected == true && !latestMonitoringServiceInstalled) ||
                                                   (InstallationEnvironment.UserPrefs.IsNewDirectorAvailable && DirectorGroup?.IsSelected == true && !latestDirectorInstalled); // irrespective of Obrotro cloud, mon service new feature option enabled with force user selection.

            // Recomputed so the page disables itself when the new selection leaves no option
            // visible.
            Enabled = GetPageState();
        }

        /// <summary>
        /// Static because it runs in the base constructor call, before the instance exists. It
        /// writes the shared static fields as a side effect.
        /// </summary>
        private static IEnumerable<OptionViewModel> CreateListOfOptions(ServerDataModel dataModel)
        {
            // save the list of installable components for future usage
            _sqlComponent = InstallationEnvironment.Manager.GetComponent<SqlExpressComponent>();
            _raComponent = InstallationEnvironment.Manager.GetComponent<RemoteAssistanceComponent>();

            // The order added here (SQL, Remote Assistance, monitoring) is the order of
            // ListOfOptions.
            List<OptionViewModel> options = new List<OptionViewModel>();

            // set initial value for the Sql option; if an upgrade exists, disable Sql - otherwise query for previous user setting
            //
            var installSqlInitialValue = !InstallationEnvironment.Upgrading && InstallationEnvironment.UserPrefs.InstallSqlServer;

            // set initial value for the Remote Assistance option
            //
            var remoteAssistInitialValue = InstallationEnvironment.UserPrefs.InstallRemoteAssistance;

            // set initial value for Monitoring new feature option
            //
            var monitoringFeatureInitialValue = InstallationEnvironment.UserPrefs.InstallMonitorNewFeatures;

            // initialize installation options
            //
            _sqlOption = new OptionViewModel(
                    () => dataModel.InstallSql,
                    PageStrings.ConfigureControllerPage_InstallSQL,
                    PageStrings.ConfigureControllerPage_InstallSQL_Description,
                    dataModel,
                    installSqlInitialValue)
            {
                FirewallName = PageStrings.ConfigureControllerPage_SQLOptionName,
                ShowInSummary = false
            };
            // The SQL option carries a firewall name and stays out of the summary.
            options.Add(_sqlOption);

            //Add Remote Assistance option
            _remoteAssistOption = new OptionViewModel(
                () => dataModel.InstallRemoteAssistance,
                PageStrings.ConfigureControllerPage_InstallRA,
                PageStrings.ConfigureControllerPage_InstallRA_Description,
                dataModel,
                remoteAssistInitialValue) { Visible = true };

            options.Add(_remoteAssistOption);

            //Add Monitoring service option
            var dmcComponent = InstallationEnvironment.Manager.GetComponent<Obrotro.MetaInstaller.Server.Components.DMCComponent>();

            // The label embeds the Director component's branding version through a current-culture
            // format string.
            _monitoringNewFeatures = new OptionViewModel(
                () => dataModel.InstallMonitorNewFeatures,
                string.Format(CultureInfo.CurrentCulture, PageStrings.ConfigureControllerPage_InstallMonitorNewFeatures, dmcComponent.BrandingVersion),
                PageStrings.ConfigureControllerPage_InstallMonitorNewFeatures_Description,                
                dataModel,
                monitoringFeatureInitialValue) { Visible = true, MoreInfoViewModel = new MoreInfoViewModel(PageStrings.ConfigureControllerPage_InstallMonitorNewFeatures_MoreInfo_Header, PageStrings.ConfigureControllerPage_InstallMonitorNewFeatures_MoreInfo_LinkText, PageStrings.ConfigureControllerPage_InstallMonitorNewFeatures_MoreInfo_Link) };

            options.Add(_monitoringNewFeatures);

            // Returned to the base constructor, which keeps it as ListOfOptions.
            return options;
        }

        /// <summary>
        /// If any of the three groups is missing, the base state is returned as is. With all three
        /// present the page also needs at least one visible option; for example, all three options
        /// hidden gives false even when the base state is true.
        /// </summary>
        public override bool GetPageState()
        {
            var orgState = base.GetPageState();
            if (ControllerGroup == null || DirectorGroup == null || SPABrokerGroup == null)
            {
                return orgState;
            }

            // if any of the options are visible, the page should be active
            return orgState && ListOfOptions.Any(comp => comp.Visible);
        }

        public override Result PageValidate(WizardOperation action)
        {
            // Closes any open more-info panel on each option before leaving the page.
            if (_sqlOption != null && _sqlOption.MoreInfoViewModel != null)
                _sqlOption.MoreInfoViewModel.IsVisible = false;
            if(_remoteAssistOption != null && _remoteAssistOption.MoreInfoViewModel != null)
                _remoteAssistOption.MoreInfoViewModel.IsVisible = false;
            if(_monitoringNewFeatures != null && _monitoringNewFeatures.MoreInfoViewModel != null)
                _monitoringNewFeatures.MoreInfoViewModel.IsVisible = false;

            //Raise a warning if the Controller is selected and available memory doesn't meet the minimum requirements
            if (this.BaseDataModel.GetComponentViewModel<BrokerServicesComponentGroup>()?.IsSelected == true && !(LowMemoryCheckAlreadyPerformed) && action == WizardOperation.MoveNext)
            {
                //Controller is selected, check for available memory
                // default memory required for installation is 5 GB
                IInstallableComponentGroup brokerServicesComponentGroup = InstallationEnvironment.AvailableInstallationGroups.First(x => x is BrokerServicesComponentGroup);

                // Name and minimum memory come from the broker services group in the installation
                // environment; 5 * 1024 is the fallback minimum.
                PkgEventComponentName = (brokerServicesComponentGroup != null) ? brokerServicesComponentGroup.GetType().Name : "Controller";
                MinimumMemoryRequired = (brokerServicesComponentGroup != null) ? brokerServicesComponentGroup.TotalPhysicalMemoryRequired : 5 * 1024;
                // Compared directly with MinimumMemoryRequired, so both must be in the same unit.
                AvailablePhysicalMemory = CoreUtilities.GetTotalPhysicalMemory();

                // For example, a minimum of 5120 with 4096 available shows the warning; equal
                // values do not.
                if (AvailablePhysicalMemory < MinimumMemoryRequired && !(LowMemoryCheckAlreadyPerformed))
                {
                    // Set before the dialog is shown, so later validations skip the whole check.
                    LowMemoryCheckAlreadyPerformed = true;

                    Log.TraceMsg(String.Format(CultureInfo.CurrentCulture, PageStrings.PhysicalMemoryCheck_UIMessage));
                    IDialogHost dialogHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    var messageService = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                    Collection<String> buttoncaptions = new Collection<string>{PageStrings.PhysicalMemoryCheck_ButtonLabel};
                    // A warning with a single button; it informs the user and does not stop the
                    // page from moving on.
                    messageService.ShowMessage(dialogHost, MessageDialogIcon.Warning, PageStrings.PhysicalMemoryCheck_UIMessage, buttoncaptions, 1);

                    Log.TraceMsg(@"Required:" + MinimumMemoryRequired.ToString(CultureInfo.InvariantCulture) + @",Actual:" + AvailablePhysicalMemory.ToString(CultureInfo.InvariantCulture));
                    // A Finish action records a cancel outcome flagged true; any other action
                    // records the warning as ignored, flagged false.
                    if ( WizardOperation.Finish == action)
                    {
                        Log.TraceMsg(@"Canceling the Wizard");
                        var ev = Obrotro.MetaInstaller.Analytics.Session.Controller.NewPkgEvent("HW LowMe", "prechk", PkgEventComponentName);
                        Obrotro.MetaInstaller.Analytics.Session.Controller.ClosePkgEvent(ev, AvailablePhysicalMemory, "cancel", true);
                    }
                    else
                    {
                        Log.TraceMsg(@"Moving within the Wizard");
                        var ev = Obrotro.MetaInstaller.Analytics.Session.Controller.NewPkgEvent("HW LowMe", "prechk", PkgEventComponentName);
                        Obrotro.MetaInstaller.Analytics.Session.Controller.ClosePkgEvent(ev, AvailablePhysicalMemory, "ignore", false);
                    }
                }
            }

            // Refreshes prerequisites from the current selections before the base validation runs.
            BaseDataModel.UpdatePrerequisiteList();
            return base.PageValidate(action);
        }

        /// <summary>
        /// Uses the memory values saved by the last check in PageValidate, so a cancel after a
        /// low-memory warning is recorded as a cancel event.
        /// </summary>
        public override bool WizardCanceled()
        {
           Log.TraceMsg(@"Wizard Canceled");
           if (AvailablePhysicalMemory < MinimumMemoryRequired)
           {
               Log.TraceMsg(@"Required:" + MinimumMemoryRequired.ToString(CultureInfo.InvariantCulture) + @",Actual:" + AvailablePhysicalMemory.ToString(CultureInfo.InvariantCulture));
               var ev = Obrotro.MetaInstaller.Analytics.Session.Controller.NewPkgEvent("HW LowMe", "prechk", PkgEventComponentName);
               Obrotro.MetaInstaller.Analytics.Session.Controller.ClosePkgEvent(ev, AvailablePhysicalMemory, "cancel", true);
           }
           // The base implementation decides the return value; the logging here does not change
           // it.
           return base.WizardCanceled();
        }
    }
}

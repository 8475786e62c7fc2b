namespace Obrotro.MetaInstaller.UI.Pages.SR.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Obrotro.MetaInstaller.SRComponents.ComponentGroups;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.WizardFramework;

    /// <summary>
    /// View model used on the page that selects Server components to install.
    /// </summary>
    public sealed class SRFeaturesPageViewModel : FeaturesPageViewModel
    {
        private readonly ComponentGroupViewModel srServer;

        /// <summary>
        /// These static fields are assigned in CreateListOfOptions, which runs as a
        /// base-constructor argument before the constructor body. Each new instance overwrites
        /// them, and the selection handlers read them.
        /// </summary>
        private static OptionViewModel _srServerPolicyConsoleOption;
        private static OptionViewModel _srServerServerOption;
        private static OptionViewModel _srServerLoggingOption;
        private static OptionViewModel _srServerDatabaseOption;

        public SRFeaturesPageViewModel(MainWindowViewModel mainWindowViewModel,
            SRDataModel dataModel) : base(mainWindowViewModel, dataModel, CreateListOfOptions(dataModel))
        {
            // This is a null reference check to fix a bug where architectureless installations crash at this point.
            // A better solution would be to skip pages that shouldn't appear, but given that none of the install modes are originally architecturless
            // this would require refactoring of the wizard.
            if (dataModel == null)
            {
                // Returning here leaves srServer null and skips setting Enabled.
                return;
            }

            try
            {
                // Single throws when no group or more than one group is an SRServerComponentGroup.
                // The catch below then leaves srServer null and no handlers registered.
                this.srServer =
                    this.BaseDataModel.ComponentGroups.Single(x => x.ComponentGroup is SRServerComponentGroup);

                this.RegisterOnPropertyChangedHandler(() => this.SRServer.IsSelected,
                    () =>
                        {
                            this.Enabled = this.GetPageState();
                        });

                this.RegisterOnPropertyChangedHandler(() => this.SelectAll, this.SelectAllChanged);
            }
            catch (Exception)
            {
                Log.TraceErr("ServerControllerPageViewModel: One or more server component groups not found.");
            }

            // This runs on both the success and the failure path. When srServer is null,
            // GetPageState falls back to the install mode alone.
            this.Enabled = this.GetPageState();
        }

        /// <summary>
        /// The SRServer component group
        /// </summary>
        public ComponentGroupViewModel SRServer
        {
            get
            {
                return this.srServer;
            }
        }

        /// <summary>
        /// The datamodel cast as what it really is.
        /// </summary>
        public SRDataModel SRDataModel
        {
            get
            {
                return this.DataModel as SRDataModel;
            }
        }

        private void SelectAllChanged()
        {
            // Logging and Database depend on the Server option. Clearing Server deselects both and
            // hides them, so neither can stay selected while invisible.
            if (!_srServerServerOption.IsSelected)
            {
                _srServerLoggingOption.IsSelected = false;
                _srServerLoggingOption.Visible = false;
                _srServerDatabaseOption.IsSelected = false;
                _srServerDatabaseOption.Visible = false;
            }
            else
            {
                // Logging is forced on only when SelectAll is set, but Database is always selected
                // while Server is selected. In IsSelectedChanged, Logging keeps whatever state the
                // user chose.
                if (this.SelectAll)
                {
                    _srServerLoggingOption.IsSelected = true;
                }

                _srServerLoggingOption.Visible = true;
                _srServerDatabaseOption.IsSelected = true;
                _srServerDatabaseOption.Visible = true;
            }

            // Next is enabled when at least one entry in ConfigOptions is selected. With none
            // selected, it is disabled.
            this.NextButtonEnabled = SRDataModel.ConfigOptions.Any(component => component.IsSelected);
        }

        public override void IsSelectedChanged(OptionViewModel option)
        {
            if (!_srServerServerOption.IsSelected)
            {
                _srServerLoggingOption.IsSelected = false;
                _srServerLoggingOption.Visible = false;
                _srServerDatabaseOption.IsSelected = false;
                _srServerDatabaseOption.Visible = false;
            }
            else
            {
                _srServerLoggingOption.Visible = true;
                _srServerDatabaseOption.IsSelected = true;
                _srServerDatabaseOption.Visible = true;
            }

            this.NextButtonEnabled = SRDataModel.ConfigOptions.Any(component => component.IsSelected);

            // The dependent options are adjusted before the base handler runs, so the base sees
            // their final states.
            base.IsSelectedChanged(option);
        }

        private static IEnumerable<OptionViewModel> CreateListOfOptions(SRDataModel dataModel)
        {
            var OptionsList = new List<OptionViewModel>();

            // The initial selection of each option comes from the stored user preferences.
            bool srServerPolicyConsoleDefaultState = InstallationEnvironment.UserPrefs.InstallSRPolicyConsole;
            bool srServerServerDefaultState = InstallationEnvironment.UserPrefs.InstallSRServer;
            bool srServerLoggingDefaultState = InstallationEnvironment.UserPrefs.InstallSRLogging;
            bool srServerDatabaseDefaultState = InstallationEnvironment.UserPrefs.InstallSRDatabase;

            _srServerPolicyConsoleOption = new OptionViewModel(
                () => dataModel.InstallSRServerPolicyConsole, // Binding Variable
                Resources.PageStrings.SRFeaturePage_InstallServerPolicyConsole,
                Resources.PageStrings.SRFeaturePage_InstallServerPolicyConsole_Description,
                dataModel,
                srServerPolicyConsoleDefaultState) { FirewallName = Resources.PageStrings.SRFeaturePage_InstallServerPolicyConsole_SummaryName };
            OptionsList.Add(_srServerPolicyConsoleOption);

            _srServerServerOption = new OptionViewModel(
                () => dataModel.InstallSRServerServer, // Binding Variable
                Resources.PageStrings.SRFeaturePage_InstallServerServer,
                Resources.PageStrings.SRFeaturePage_InstallServerServer_Description,
                dataModel,
                srServerServerDefaultState) { FirewallName = Resources.PageStrings.SRFeaturePage_InstallServerServer_SummaryName };
            OptionsList.Add(_srServerServerOption);

            _srServerLoggingOption = new OptionViewModel(
                () => dataModel.InstallSRServerLogging, // Binding Variable
                Resources.PageStrings.SRFeaturePage_InstallServerLogging,
                Resources.PageStrings.SRFeaturePage_InstallServerLogging_Description,
                dataModel,
                srServerLoggingDefaultState) { FirewallName = Resources.PageStrings.SRFeaturePage_InstallServerLogging_SummaryName };
            OptionsList.Add(_srServerLoggingOption);

            // Database is created disabled, so the user can't toggle it. Its selection follows the
            // Server option through the handlers.
            _srServerDatabaseOption = new OptionViewModel(
                () => dataModel.InstallSRServerDatabase, // Binding Variable
                Resources.PageStrings.SRFeaturePage_InstallServerDatabase,
                Resources.PageStrings.SRFeaturePage_InstallServerDatabase_Description,
                dataModel,
                srServerDatabaseDefaultState) { FirewallName = Resources.PageStrings.SRFeaturePage_InstallServerDatabase_SummaryName, Enabled = false };
            OptionsList.Add(_srServerDatabaseOption);

            return OptionsList;
        }

        /// <summary>
        /// Gets value that indicates whether the page is enabled or not.
        /// Overrides from base class.
        /// </summary>
        /// <returns>true if the page should be enabled, false if the page should be disabled.</returns>
        public override bool GetPageState()
        {
            if (this.srServer == null)
            {
                return InstallationEnvironment.InstallationMode == InstallMode.Install;
            }

            // The page is enabled only in Install mode, with the server group selected and not
            // already installed. For example, in Install mode with the group selected and its
            // status Installed, the result is false.
            var pageState = InstallationEnvironment.InstallationMode == InstallMode.Install &&
                           this.SRServer.IsSelected && this.SRServer.ComponentGroup.InstallationStatus(false) != InstallState.Installed;
            // A disabled page also deselects every entry in ConfigOptions, so choices made earlier
            // don't carry into the install.
            if (!pageState)
            {
                foreach (var option in SRDataModel.ConfigOptions)
                {
                    option.IsSelected = false;
                }
            }

            return pageState;
        }

        /// <summary>
        /// Fired when the page receives validation between pages.
        /// </summary>
        /// <param name="action">The direction the user is navigating.</param>
        /// <returns>The results of how the data is validated.</returns>
        public override Result PageValidate(WizardOperation action)
        {
            //// Update prerequisite check list for this page.
            // The prerequisite are only meant to be updated at at a time when no other thread is trying to access it.
            // Normally this would be page activate but the Feature pages do not have architecture and that is where it would be updated.
            // This means that it may not be null and might update slowly depending on what prereq checkers were run last time.
            this.BaseDataModel.UpdatePrerequisiteList();
            return base.PageValidate(action);
        }
    }
}

/*
 * Backs a wizard page where the user chooses whether the WEM agent uses cloud connectors or an
 * on-premises server, and enters up to four connector addresses or one server address. At
 * construction the mode comes from user preferences or, when those are unknown, from registry
 * values read by GetWemConfigurations. Switching mode saves the current list and restores the one
 * kept for the other mode. PageActivate rebuilds the list from preferences and tests each address.
 * PageValidate writes the list back to preferences and, for on-premises, adjusts the WEM firewall
 * option.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Obrotro.MetaInstaller;
    using Obrotro.MetaInstaller.UI.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Controls;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.WizardFramework;
    using Obrotro.MetaInstaller.Vda.Components;

    /// <summary>
    /// WEM server/Agent configuration options
    /// </summary>
    public sealed class WemControllerOption : BaseViewModel
    {
        #region Constructors
        /// <summary>
        /// Public constructor for the ControllerOption viewmodel object
        /// </summary>
        /// <param name="name">
        /// Controller(s) display name
        /// </param>
        /// <param name="servers">
        /// The controller server(s) label
        /// </param>
        /// <param name="type">
        /// The controller(s) type
        /// </param>
        public WemControllerOption(string name, string servers, int type)
        {
            // Values are fixed at construction, because nothing else in the class assigns them.
            this.DisplayName = name;
            this.ServersLabel = servers;
            this.ControllerType = type;
        }
        #endregion Constructros

        /// <summary>
        /// Name
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Controller server(s)
        /// </summary>
        public string ServersLabel { get; private set; }

        /// <summary>
        /// Controlelr server(s) type
        /// </summary>
        public int ControllerType { get; private set; }

        /// <summary>
        /// Returns tostring 
        /// </summary>
        /// <returns>
        /// String to display
        /// </returns>
        public override string ToString()
        {
            // Anything that renders the option through ToString shows the display name rather than
            // the type name.
            return this.DisplayName;
        }
    }

    /// <summary>
    /// The VDA WEM server page view model.
    /// </summary>
    public class VdaWemServerPageViewModel : ServerAddressesPageViewModel, IDisposable
    {
        /// <summary>
        /// Registry locations and value names read by GetWemConfigurations. The worker-mode value
        /// under the agent host key decides the infrastructure type, and the policy key holds the
        /// connector list, the broker name and the two port numbers.
        /// </summary>
        private const string WemRegKey = "SYSTEM\\CurrentControlSet\\Control\\Norskale\\Agent Host";
        private const string WemWorkerMode = "CloudAgent";
        private const string WemPolicyRegKey = "SOFTWARE\\Policies\\Norskale\\Agent Host";
        private const string WemPolicyConnectors = "CloudConnectorList";
        private const string WemPolicyBrokerSvcName = "BrokerSvcName";
        private const string WemPolicyBrokerSvcPort = "BrokerSvcPort";
        private const string WemPolicyCachedDataSyncPort = "CachedDataSyncPort";

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="VdaWemServerPageViewModel" /> class.
        /// </summary>
        /// <param name="mainWindowViewModel">
        /// The main window view model.
        /// </param>
        /// <param name="dataModel">
        /// The data model.
        /// </param>
        public VdaWemServerPageViewModel(MainWindowViewModel mainWindowViewModel, VdaDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            // The base constructor has already run with dataModel by this point, so this check
            // guards the later OptionalComponents lookup.
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            // Starting cap only; the switch below replaces it with 1 or 4 in every case.
            this._maxAddresses = 8;

            // Unknown means no mode is set yet. GetWemConfigurations then sets WemInfrastructure
            // from the registry, and when it returns false (value missing, type not recognized, or
            // an exception) the page falls back to cloud.
            if (InstallationEnvironment.UserPrefs.WemInfrastructure == WemInfrastructureType.Unknown )
            {
                //try reading back current WEM server configuration
                if (!GetWemConfigurations())
                {
                    InstallationEnvironment.UserPrefs.WemInfrastructure = WemInfrastructureType.Cloud;
                }
            }

            // Set up the fields specific to this page
            this.NavigationTitle = PageStrings.WemConfig_NavigationTitle;
            this.PageTitle = PageStrings.WemConfig_PageTitle;
            
            // The default arm makes every value other than OnPremises a cloud configuration with
            // room for four connectors, while on-premises allows a single server.
            switch (InstallationEnvironment.UserPrefs.WemInfrastructure)
            {
                case WemInfrastructureType.OnPremises:
                    // Assigned before the change handlers are registered below, so this initial
                    // value does not run WemModeChanged.
                    this.IsWemConfigCloud = false;
                    this._maxAddresses = 1;

                    break;
                case WemInfrastructureType.Cloud:
                default:
                    this.IsWemConfigCloud = true;
                    this._maxAddresses = 4;

                    break;
            }
            
            // Find the WEM agent optional component
            this.WemAgentOption = (dataModel.OptionalComponents.FirstOrDefault(x => x.Title.Equals(PageStrings.OptionalComponentVdaPage_WemAgentDescription)));

            // Register to worker mode types changed
            this.RegisterOnPropertyChangedHandler(() => this.IsWemConfigCloud, this.WemModeChanged);
            // Editing changes re-evaluate the Next button, and toggling the WEM agent component
            // re-evaluates whether this page is enabled.
            this.RegisterOnPropertyChangedHandler(() => this.Editing, this.UpdateNextButtonState);
            this.RegisterOnPropertyChangedHandler(() => this.WemAgentOption.IsSelected, () =>
            {
                this.Enabled = this.GetPageState();
            });
        }
        #endregion Constructor

        /// <summary>
        /// Null when no optional component has the WEM agent title, which is why
        /// UpdateWemUserPreferencesConfig checks it before writing the summary.
        /// </summary>
        public OptionViewModel WemAgentOption { get; }

        #region Properties

        /// <summary>
        /// Gets the instance of <see cref="VdaDataModel"/>.
        /// </summary>
        private VdaDataModel VdaDataModel
        {
            get
            {
                // Yields null if DataModel is not a VdaDataModel.
                return this.DataModel as VdaDataModel;
            }
        }

        /// <summary>
        /// Gets the AddressesCollection
        /// </summary>
        public override ObservableCollection<AddressViewModel> AddressesCollection
        {
            get
            {
                // The list lives in the data model, so the page and anything else holding that
                // model share one collection.
                return this.VdaDataModel.AddressCollection;
            }
        }

        internal override int? serverPort
        {
            // The port for this page comes from WemAgentPort, which GetWemConfigurations fills
            // from the policy registry value when present.
            get { return InstallationEnvironment.UserPrefs.WemAgentPort; }
        }

        private bool _isWemConfigCloud;
        public bool IsWemConfigCloud
        {
            set
            {
                // OnPropertyChanged raises the notification that the constructor wired to
                // WemModeChanged.
                OnPropertyChanged(ref _isWemConfigCloud, value, () => IsWemConfigCloud);
            }
            get
            {
                return _isWemConfigCloud;
            }
        }

        internal void LoadDDCservers() { 
        
            // The controller names replace the list only when they exist and differ from it, and
            // the current list is saved first so LoadUserServers can bring it back. For example,
            // with ControllerNames "ddc1" and a list of "wem1", the backup becomes "wem1" and the
            // list is rebuilt from "ddc1".
            if (!string.IsNullOrEmpty(InstallationEnvironment.UserPrefs.ControllerNames) && !InstallationEnvironment.UserPrefs.ControllerNames.Equals(AddressesCollectionToString))
            {
                _wemAddressesBackup = this.AddressesCollectionToString;
                AddTestWemServersAsync(InstallationEnvironment.UserPrefs.ControllerNames);
            }
        }

        internal void LoadUserServers()
        {
            // With a backup the list is rebuilt from it; otherwise the list is emptied, since
            // there is nothing of the user's to restore.
            if (!string.IsNullOrEmpty(_wemAddressesBackup))
            {
                AddTestWemServersAsync(_wemAddressesBackup);
            }
            else
            {
                AddressesCollection.Clear();
            }
            // Adding stays possible only while the list is below the cap for the current mode.
            AllowAdd = Adding = AddressesCollection.Count < _maxAddresses;
        }

        private void WemModeChanged()
        {
            // Each mode keeps its own list. The current entries are saved under the mode being
            // left before the list is rebuilt from what was saved for the new mode, so switching
            // to on-premises and back restores the earlier connectors.
            if (this.IsWemConfigCloud)
            {
                InstallationEnvironment.UserPrefs.WemInfrastructure = WemInfrastructureType.Cloud;
                _maxAddresses = 4;
                _wemOnpremServer = AddressesCollectionToString;
                if (string.IsNullOrEmpty(_wemCloudConnectors)) {
                    AddressesCollection.Clear();
                }
                else{ 
                   AddTestWemServersAsync(_wemCloudConnectors);
               }
            }
            else
            {
                InstallationEnvironment.UserPrefs.WemInfrastructure = WemInfrastructureType.OnPremises;
                _maxAddresses = 1;
                _wemCloudConnectors = AddressesCollectionToString;
                if (string.IsNullOrEmpty(_wemOnpremServer))
                {
                    AddressesCollection.Clear();
                }
                else
                {
                    AddTestWemServersAsync(_wemOnpremServer);
                }
            }

            AllowAdd = Adding = AddressesCollection.Count < _maxAddresses;
            // Any edit in progress ends with the switch, and the Next button is then updated for
            // the new list.
            Editing = false;
            this.UpdateNextButtonState();
        }

        /// <summary>
        /// With an argument, the collection is replaced by the argument's space-separated entries.
        /// Without one, entries come from the saved cloud or on-premises preference, and only when
        /// the collection is empty. Empty parts are skipped and entries beyond the cap are dropped,
        /// so "a  b c" with a cap of 1 adds only "a" at index 1. Each added entry is passed to
        /// TestAddress straight away.
        /// </summary>
        public void AddTestWemServersAsync(string ServerList = null)
        {
            string[] prevConnectors = new string[] { };
            if (!string.IsNullOrEmpty(ServerList))
            { 
                AddressesCollection.Clear();
                prevConnectors = ServerList.Split(' ');
            }
            else if (AddressesCollection.Count == 0)
            {
                //initialize 
                if (InstallationEnvironment.UserPrefs.WemInfrastructure == WemInfrastructureType.Cloud && !string.IsNullOrEmpty(InstallationEnvironment.UserPrefs.WemCloudConnectors))
                {
                    prevConnectors = InstallationEnvironment.UserPrefs.WemCloudConnectors.Split(' ');
                }
                else if (InstallationEnvironment.UserPrefs.WemInfrastructure == WemInfrastructureType.OnPremises && !string.IsNullOrEmpty(InstallationEnvironment.UserPrefs.WemServerNames))
                {
                    prevConnectors = InstallationEnvironment.UserPrefs.WemServerNames.Split(' ');
                }
            }

            foreach (string val in prevConnectors)
            {
                if (!string.IsNullOrEmpty(val) && AddressesCollection.Count < this._maxAddresses)
                {
                    var item = new AddressViewModel()
                    {
                        Address = val,
                        Index = AddressesCollection.Count + 1
                    };
                    AddressesCollection.Add(item);
                    this.TestAddress(item);
                }
            }

            // Entries may have been dropped at the cap, so adding stays open only while the list
            // is below it.
            AllowAdd = Adding = AddressesCollection.Count < _maxAddresses;
        }

      
        /// <summary>
        /// Copies the agent's existing configuration from the registry into user preferences, and
        /// returns true only when a worker-mode value with a recognized type was found.
        /// </summary>
        public static bool GetWemConfigurations() {
            try
            {
                int WemServerType=(int)WemInfrastructureType.Cloud;

                // Without the worker-mode value there is nothing to restore, so the method returns
                // false and leaves preferences untouched.
                if (RegistryUtilities.CheckRegKeyRegValueExists(WemRegKey, WemWorkerMode))
                {
                    WemServerType = (int)RegistryUtilities.GetRegValue(WemRegKey, WemWorkerMode);
                }
                else {
                    return false;
                }

                //get agent configuration option based on agent type (onprem, cloud)
                if (WemServerType == (int)WemInfrastructureType.Cloud)
                {

                    InstallationEnvironment.UserPrefs.WemInfrastructure = WemInfrastructureType.Cloud;
                    if (RegistryUtilities.CheckRegKeyRegValueExists(WemPolicyRegKey, WemPolicyConnectors))
                    {
                        // The connector list is cast to a string array and stored joined by single
                        // spaces, the form that AddTestWemServersAsync splits on.
                        string[] connList = (string[])RegistryUtilities.GetRegValue(WemPolicyRegKey, WemPolicyConnectors);
                        InstallationEnvironment.UserPrefs.WemCloudConnectors = string.Join(" ", connList);
                    }
                }
                else if (WemServerType == (int)WemInfrastructureType.OnPremises)
                {
                    InstallationEnvironment.UserPrefs.WemInfrastructure = WemInfrastructureType.OnPremises;
                    if (RegistryUtilities.CheckRegKeyRegValueExists(WemPolicyRegKey, WemPolicyBrokerSvcName))
                    {
                        // On-premises keeps a single broker name string rather than a list.
                        InstallationEnvironment.UserPrefs.WemServerNames = (string)RegistryUtilities.GetRegValue(WemPolicyRegKey, WemPolicyBrokerSvcName);
                    }
                }
                else
                {
                    // Any other worker-mode value is logged and treated as no usable
                    // configuration.
                    Log.TraceMsg(string.Format("[wrn] Unrecognized WEM Infrastructure type:{0} @{1}", WemServerType, (WemRegKey + ":" + WemWorkerMode)));
                    return false;
                }
                //check the i/o data
                if (RegistryUtilities.CheckRegKeyRegValueExists(WemPolicyRegKey, WemPolicyBrokerSvcPort))
                {
                  InstallationEnvironment.UserPrefs.WemAgentPort = (int)RegistryUtilities.GetRegValue(WemPolicyRegKey, WemPolicyBrokerSvcPort);
                  InstallationEnvironment.UserPrefs.WemAddFirewallRules = true;
                }
                if (RegistryUtilities.CheckRegKeyRegValueExists(WemPolicyRegKey, WemPolicyCachedDataSyncPort))
                {
                   InstallationEnvironment.UserPrefs.WemCachedDataSyncPort = (int)RegistryUtilities.GetRegValue(WemPolicyRegKey, WemPolicyCachedDataSyncPort);
                   InstallationEnvironment.UserPrefs.WemAddFirewallRules = true;
                }

                Log.TraceMsg("Successfullty extracted WEM Configuration data: [{0}]", (WemServerType == (int)WemInfrastructureType.Cloud) ? InstallationEnvironment.UserPrefs.WemCloudConnectors : InstallationEnvironment.UserPrefs.WemServerNames);
                return true;
            }
            catch (Exception e)
            {
                // A failure, such as a value whose type makes a cast throw, is logged and reported
                // as false, and preferences written before the failure keep their new values.
                Log.TraceErr("Failed to extract WEM Configuration data --");
                Log.TraceException(e);
            }

            return false;

        }

        /// <summary>
        /// Updates the local data model with the latest INFO
        /// </summary>
        private void UpdateWemUserPreferencesConfig()
        {
            //verify that we have intent to configure Cloud/OnPrem
            if ( IsWemConfigCloud)
            {
                // Only the list for the active mode is saved; the other mode's preference keeps
                // its earlier value.
                InstallationEnvironment.UserPrefs.WemInfrastructure = WemInfrastructureType.Cloud;
                InstallationEnvironment.UserPrefs.WemCloudConnectors = this.AddressesCollectionToString;
                if (WemAgentOption != null)
                {
                    // The summary is the mode label with its underscores removed, a colon, then
                    // the list. For example, a label "_Cloud" with connectors "c1 c2" gives
                    // "Cloud: c1 c2".
                    WemAgentOption.Config = PageStrings.WemConfig_TypeCloud.Replace("_", "")+": " + InstallationEnvironment.UserPrefs.WemCloudConnectors;
                }
            }
            else
            {
                InstallationEnvironment.UserPrefs.WemInfrastructure = WemInfrastructureType.OnPremises;
                InstallationEnvironment.UserPrefs.WemServerNames = this.AddressesCollectionToString;
                if (WemAgentOption != null)
                {
                    WemAgentOption.Config = PageStrings.WemConfig_TypeOnprem.Replace("_", "") + ": " + InstallationEnvironment.UserPrefs.WemServerNames;
                }
            }

        }
       
        #endregion

        #region Public Methodss
        /// <summary>
        /// Lists held while the user works on another one: the list replaced by LoadDDCservers, and
        /// the last cloud and on-premises lists saved by WemModeChanged.
        /// </summary>
        private string _wemAddressesBackup;
        private string _wemCloudConnectors;
        private string _wemOnpremServer;

        /// <summary>
        /// Gets the actives pagestate.
        /// </summary>
        /// <returns>
        /// The get page state.
        /// </returns>
        public override bool GetPageState()
        {
            // The page is enabled only when the WEM agent component is chosen; install modes not
            // handled below also fall through to false.
            if (InstallationEnvironment.UserPrefs.OptionalComponentWemAgent)
            {    
               switch (InstallationEnvironment.InstallationMode)
                {
                   // New installs and migrations show the page only when no version of the agent
                   // is installed yet.
                   case InstallMode.Install:
                   case InstallMode.MigrateTo:
                       //if the component is already installed, we won't have to reconfigure
                       return !InstallationEnvironment.Manager.GetComponent(typeof(WemAgentComponent)).AVersionIsInstalled;
                   // Modify refreshes preferences from the registry first, then shows the page
                   // only when the agent is installed.
                   case InstallMode.Modify:
                       //for a Modify scenario, check that we can indeed extract some WEM configuration information from the windows registry 
                       GetWemConfigurations();
                      return InstallationEnvironment.Manager.GetComponent(typeof(WemAgentComponent)).AVersionIsInstalled;
               }
            }
      
            return false;
        }
      
        /// <summary>
        /// Page activation method
        /// </summary>
        /// <param name="action">
        /// The action.
        /// </param>
        /// <returns>
        /// Previous result state
        /// </returns>
        public override Result PageActivate(WizardOperation action)
        {

            // The list is emptied first so that the argument-less AddTestWemServersAsync reloads
            // it from the saved preference for the current mode.
            if (InstallationEnvironment.InstallationMode == InstallMode.Modify)
            {
                this.AddressesCollection.Clear();
                AddTestWemServersAsync();
                this.UpdateNextButtonState();
            }
            else
            {
                this.AddressesCollection.Clear();
                AddTestWemServersAsync();
                this.UpdateNextButtonState();
            }
            return base.PageActivate(action);
        }


        public override Result PageValidate(WizardOperation action)
        {
           // Preferences are written before either return, so both Back and Next keep the entered
           // list.
           UpdateWemUserPreferencesConfig();

           if(IsWemConfigCloud){
              return base.PageValidate(action);
           }

           //if we have on-prim configuration, than also add onprim firewall rule
            foreach (OptionViewModel option in this.BaseDataModel.ConfigOptions)
            {
                // Only the first config option with the WEM firewall name is changed. It is
                // cleared, then selected only when moving Next with the agent installed or chosen,
                // so going Back leaves the rule off.
                if (string.Equals(option.FirewallName, PageStrings.WemFirewallName))
                {
                    Log.TraceMsg("[WEM] option={0}, (InstallationEnvironment.UserPrefs.OptionalComponentWemAgent={1})", option.Name, InstallationEnvironment.UserPrefs.OptionalComponentWemAgent);
                    option.IsSelected = false;

                    if ((InstallationEnvironment.Manager.GetComponent(typeof(WemAgentComponent)).AVersionIsInstalled) || 
                        (InstallationEnvironment.UserPrefs.OptionalComponentWemAgent)) 
                    {
                        // When we're moving forward, enable the firewall rule
                        option.IsSelected = action == WizardOperation.Next;
                    }
                    break;           
                }
            }
           
            // Once the WizardOperation has been tested and behavoir adjusted re call base method
            return base.PageValidate(action);
        }
        #endregion
    }
}

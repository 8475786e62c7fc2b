/*
 * Drives the wizard page that collects the Session Recording server address, agent port and
 * protocol for the agent install, and mirrors every edit into the shared SRDataModel. The
 * constructor seeds the address, port and protocol from the data model. It then wires change
 * handlers so that edits to the two address view models, the protocol choice and the option
 * checkboxes write back to the data model and recompute whether Next is enabled. The test command
 * clears the server address's test state, probes the server on a BackgroundWorker through
 * TestSRServerConnectivity, and the completion handler clears the Testing flag. Whether the page
 * is enabled depends on the install mode and on the SR agent component group's selection and
 * installed state.
 */
using Obrotro.Console.Common;
using Obrotro.MetaInstaller.UI.Common;
using Obrotro.MetaInstaller.SRComponents.ComponentGroups;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Controls;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.WizardFramework;
using Obrotro.MetaInstaller;
using Obrotro.MetaInstaller.Properties;
using static Obrotro.MetaInstaller.InstallationEnvironment;
using System.Collections;
using static System.Net.WebRequestMethods;

namespace Obrotro.MetaInstaller.UI.Pages.SR.ViewModels
{
    public class SRAgentConfigPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Indexes into _srProtocolComboOptions: 0 is the HTTPS entry and 1 the HTTP entry,
        /// matching the order in which that collection is built.
        /// </summary>
        private const int _srProtocolDefaultInx = 0;
        private const int _srProtocolHttpInx = 1;

        /// <summary>
        /// Set in the constructor by the Single lookup and stays null if that lookup throws, which
        /// GetPageState treats as the case with no agent group.
        /// </summary>
        private readonly ComponentGroupViewModel srAgent;
        
        private SRProtocolOption _protocolType;

        /// <summary>
        /// Static, so each new page instance overwrites it when CreateListOfOptions runs.
        /// </summary>
        private static OptionViewModel _srAzureADSupportEnabledOption;

        /// <summary>
        /// The index constants point into this list, so reordering the entries changes which
        /// protocol the constructor and a null selection fall back to.
        /// </summary>
        private ObservableCollection<SRProtocolOption> _srProtocolComboOptions = new ObservableCollection<SRProtocolOption>
        {
	        new SRProtocolOption(PageStrings.SRAgentConfigPage_Dropdown_Protocol_HTTPS,SRAgentProtocolType.Https),
	        new SRProtocolOption(PageStrings.SRAgentConfigPage_Dropdown_Protocol_HTTP,SRAgentProtocolType.Http)
        };

        /// <summary>
        /// Serialises the reset-and-start sequence in TestAddress(AddressViewModel, ...).
        /// </summary>
        private readonly object _testSRServerAddressLock = new object();

        /// <summary>
        /// Default port texts; SRProtocolOptionPropertyChanged copies one of them into
        /// CurrentSRAgentPort whenever the protocol changes.
        /// </summary>
        private string _httpsPort;
        private string _httpPort;

        public SRAgentConfigPageViewModel(MainWindowViewModel mainWindowViewModel, SRDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.SRAgentConfigPage_PageTitle;
            NavigationTitle = PageStrings.SRAgentConfigPage_NavigationTitle;
            // All wiring sits in one try block, so a failure at any step leaves the later steps
            // undone. The catch logs the same fixed message for any exception, and Enabled is
            // still computed afterwards.
            try
            {
                CurrentSRServerAddress = new AddressViewModel();
                CurrentSRAgentPort = new AddressViewModel(); 
                
                // Only a stored value equal to the HTTPS display string selects index 0; any other
                // value, including null or empty, selects index 1 (HTTP).
                int selectedProtocolComboInx =
                    (SRDataModel.SRProtocolForAgent == PageStrings.SRAgentConfigPage_Dropdown_Protocol_HTTPS)
                        ? _srProtocolDefaultInx
                        : _srProtocolHttpInx;
                // Setting ProtocolType here runs before its change handler is registered, so the
                // stored port below is not replaced with a default port.
                ProtocolType = _srProtocolComboOptions[selectedProtocolComboInx];
                // The stored values are copied in before the PropertyChanged subscriptions, so
                // these assignments do not run AddressViewModelPropertyChanged.
                CurrentSRAgentPort.Address = SRDataModel.SRPortForAgent;
                CurrentSRServerAddress.Address = SRDataModel.SRServerNameForAgent;
                HttpsPort = PageStrings.SRAgentConfigPage_Add_Port_HTTPS;
                HttpPort = PageStrings.SRAgentConfigPage_Add_Port_HTTP;

                // Listen to AddressViewModel's PropertyChanged Event   
                CurrentSRServerAddress.PropertyChanged += AddressViewModelPropertyChanged;
                CurrentSRAgentPort.PropertyChanged += AddressViewModelPropertyChanged;
                // From here on, choosing a protocol replaces the port with the matching value from
                // HttpsPort or HttpPort.
                RegisterOnPropertyChangedHandler(() => ProtocolType, SRProtocolOptionPropertyChanged);

                // Read-only wrapper over the data model's collection, so the options added in the
                // loop below appear in it.
                ListOfAgentOptions = new ReadOnlyObservableCollection<OptionViewModel>(SRDataModel.AgentConfigOptions);

                // will run through and create the options for SR Agent install pages 
                foreach (OptionViewModel option in CreateListOfOptions(dataModel))
                {
                    // Each option is subscribed so that a change to its IsSelected recomputes
                    // EnableSRAzureADSupportForAgent.
                    SRDataModel.AgentConfigOptions.Add(option);
                    option.PropertyChanged += OptionViewModelPropertyChanged;
                }

                // Assign Test wizard button
                TestCommand = new SimpleParameterCommand(TestAddressExecute, TestAddressCanExecute);
                // Next stays disabled until an address change finds both the server address and
                // the port non-blank.
                NextButtonEnabled = false;

                // Get the reference of SRAgent component group
                srAgent = BaseDataModel.ComponentGroups.Single(x => x.ComponentGroup is SRAgentComponentGroup);
                // Single throws when there is no SR agent component group or more than one, which
                // lands in the catch below. Otherwise page enablement is recomputed whenever the
                // agent's selection changes.
                RegisterOnPropertyChangedHandler(() => SRAgent.IsSelected,() => { Enabled = GetPageState(); });
            }
            catch (Exception)
            {
                Log.TraceErr("SRAgentConfigPageViewModel: SRAgent component group not found.");
            }
            // Computed outside the try so the page state is set even when the lookup failed and
            // SRAgent is null.
            Enabled = GetPageState();
        }

        public ComponentGroupViewModel SRAgent
        {
            get
            {
                return srAgent;
            }
        }

        /// <summary>
        /// Cast with as, so this yields null instead of throwing when DataModel is of another type.
        /// </summary>
        private SRDataModel SRDataModel 
        {
            get
            {
                return DataModel as SRDataModel;
            }
        }

        /// <summary>
        ///     Get/set the current Session Recording (SR) Server Address to be tested
        /// </summary>
        public AddressViewModel CurrentSRServerAddress { get; private set; }

        /// <summary>
        ///     Get/set the current Session Recording (SR) Agent port to be tested
        /// </summary>
        public AddressViewModel CurrentSRAgentPort { get; private set; }

        /// <summary>
        ///     Get the list of protocol options
        /// </summary>
        public ObservableCollection<SRProtocolOption> ComboOptions
        {
            get
            {
                return _srProtocolComboOptions;
            }
        }
        
        /// <summary>
        ///     Get/set the Protocol Type
        /// </summary>
        public SRProtocolOption ProtocolType
        {
            get
            {
                return _protocolType;
            }
            set
            {
                // A null selection falls back to the HTTPS entry instead of being stored as null.
                if (value == null)
                {
                    value = _srProtocolComboOptions[_srProtocolDefaultInx];
                }
                // The data model's protocol string is written before the change notification, so
                // handlers that react to ProtocolType already see the new string.
                SRDataModel.SRProtocolForAgent = (value.TypeOfProtocol == SRAgentProtocolType.Https) ? PageStrings.SRAgentConfigPage_Dropdown_Protocol_HTTPS : PageStrings.SRAgentConfigPage_Dropdown_Protocol_HTTP;
                OnPropertyChanged(ref _protocolType, value, () => ProtocolType);
            }
        }

        /// <summary>
        ///     Get/set Https Port value
        /// </summary>
        public string HttpsPort
        {
            get
            {
                return _httpsPort;
            }
            set
            {
                OnPropertyChanged(ref _httpsPort, value, () => HttpsPort);
            }
        }

        /// <summary>
        ///     Get/set Http Port value
        /// </summary>
        public string HttpPort
        {
            get
            {
                return _httpPort;
            }
            set
            {
                OnPropertyChanged(ref _httpPort, value, () => HttpPort);
            }
        }

        /// <summary>
        /// These pass-through properties read and write the SRDataModel fields directly and raise
        /// this view model's change notification on set.
        /// </summary>
        public string SRServerNameForAgent
        {
            get
            {
                return SRDataModel.SRServerNameForAgent;
            }
            set
            {
                OnPropertyChanged(() => SRDataModel.SRServerNameForAgent, value, () => SRServerNameForAgent);
            }
        }
        
        public string SRProtocolForAgent
        {
            get
            {
                return SRDataModel.SRProtocolForAgent;
            }
            set
            {
                OnPropertyChanged(() => SRDataModel.SRProtocolForAgent, value, () => SRProtocolForAgent);
            }
        }

        public string SRPortForAgent
        {
            get
            {
                return SRDataModel.SRPortForAgent;
            }
            set
            {
                OnPropertyChanged(() => SRDataModel.SRPortForAgent, value, () => SRPortForAgent);
            }
        }

        public bool EnableSRAzureADSupportForAgent
        {
            get
            {
                return SRDataModel.EnableSRAzureADSupportForAgent;
            }
            set
            {
                OnPropertyChanged(() => SRDataModel.EnableSRAzureADSupportForAgent, value, () => EnableSRAzureADSupportForAgent);
            }
        }

        /// <summary>
        ///     Get the available options for the SRAgent machine
        /// </summary>
        public ReadOnlyObservableCollection<OptionViewModel> ListOfAgentOptions { get; private set; }

        /// <summary>
        ///     Get/set Test Wizard command.
        /// </summary>
        public SimpleParameterCommand TestCommand { get; set; }

        /// <summary>
        /// This function will handle any changed made to the main options under the server configuration pages
        /// This includes enabling and disabling options
        /// </summary>
        private void OptionViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var option = sender as OptionViewModel;
            if (option == null)
            {
                return;
            }

            // Only IsSelected changes matter; other notifications from the option are ignored.
            if (!string.Equals(e.PropertyName, ReflectionUtilities.GetPropertyName(() => option.IsSelected)))
            {
                return;
            } 
            // An option that is not visible counts as selected, so the flag is true only when
            // every visible option is checked; an empty list also gives true.
            EnableSRAzureADSupportForAgent = ListOfAgentOptions.All(anOption => anOption.IsSelected || !anOption.Visible);
        }

        private void AddressViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var address = sender as AddressViewModel;
            if (address == null)
            {
                return;
            }

            // Other property changes on the address view models, such as Testing or TestSuccess
            // during a test, are ignored.
            if (!string.Equals(e.PropertyName, ReflectionUtilities.GetPropertyName(() => address.Address)))
            {
                return;
            }

            // Both values are copied back on any address change, whichever of the two view models
            // raised it.
            SRServerNameForAgent = CurrentSRServerAddress.Address;
            SRPortForAgent = CurrentSRAgentPort.Address;
            // Example: server "srv01" with port "   " leaves Next disabled, because the port trims
            // to empty.
            NextButtonEnabled = ValidateNotEmpty(CurrentSRServerAddress.Address) && ValidateNotEmpty(CurrentSRAgentPort.Address);

        }

        private void SRProtocolOptionPropertyChanged()
        {
            SRProtocolForAgent = (ProtocolType.TypeOfProtocol == SRAgentProtocolType.Https) ? PageStrings.SRAgentConfigPage_Dropdown_Protocol_HTTPS : PageStrings.SRAgentConfigPage_Dropdown_Protocol_HTTP;
            // Switching protocol discards any port the user typed. Assigning the port fires
            // AddressViewModelPropertyChanged, which updates SRPortForAgent and the Next button.
            CurrentSRAgentPort.Address = (ProtocolType.TypeOfProtocol == SRAgentProtocolType.Https) ? HttpsPort : HttpPort;


        }


        /// <summary>
        /// Checks the server address view model, not the command parameter. The test is allowed
        /// only when no test is running and the address is non-blank.
        /// </summary>
        private bool TestAddressCanExecute(object item)
        {
            var address = CurrentSRServerAddress;
            return address != null && (!address.Testing && ValidateNotEmpty(address.Address));
        }

        private void TestAddressExecute(object item)
        {
            // A non-null parameter of any other type makes this cast throw.
            var addressViewModel = (AddressViewModel)item;
            TestAddress(addressViewModel, TestAddressExecuteComplete);
        }

        private void TestAddress(AddressViewModel addressViewModel, RunWorkerCompletedEventHandler completedHandler)
        {
            // The test results are reset to null and Testing is set before the worker starts, so
            // TestAddressCanExecute returns false for the duration of the test.
            lock (_testSRServerAddressLock)
            {
                CurrentSRServerAddress.TestSuccess = null;
                CurrentSRServerAddress.TestOnAddSuccess = null;
                CurrentSRServerAddress.Testing = true;
                // With a null address no worker is started; the command path already excludes this
                // case, because ValidateNotEmpty(null) is false.
                if (CurrentSRServerAddress.Address != null)
                {
                    using (var backgroundWorker = new BackgroundWorker())
                    {
                        backgroundWorker.DoWork += TestAddress;
                        backgroundWorker.RunWorkerCompleted += completedHandler;
                        // RunWorkerAsync returns at once: the probe runs on a thread-pool thread,
                        // and completedHandler runs after the probe finishes.
                        backgroundWorker.RunWorkerAsync(addressViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It ignores the argument and reads the current server address,
        /// protocol, port and Azure AD flag from the view model when it runs.
        /// </summary>
        private void TestAddress(object sender, DoWorkEventArgs e)
        {
            var addressViewModel = CurrentSRServerAddress;

            try
            {
                addressViewModel.TestSuccess = TestSRServerConnectivity(addressViewModel.Address, SRProtocolForAgent, CurrentSRAgentPort.Address, EnableSRAzureADSupportForAgent);
            }
            catch (Exception ex)
            {
                // A thrown exception leaves TestSuccess at the null set before the start, which
                // the check below reports as unreachable.
                Log.TraceErr("Exception in test SR Server Address:" + ex.Message);
            }

            // Both false and null set the unreachable message; on success ErrorMessage is left
            // unchanged.
            if (addressViewModel.TestSuccess != true)
            {
                addressViewModel.ErrorMessage = Obrotro.MetaInstaller.Properties.Resources.TestSRServerErrorServerUnreachable;
                return;
            }

            return;
        }

        private static bool TestSRServerConnectivity(string address, string protocol, string port, bool enableSRAzureADSupportForAgent)
        {
            bool success = false;
            string fullUri = string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}/SessionRecordingBroker/PolicyAdministration.rem?wsdl", protocol, address, port);
            if (enableSRAzureADSupportForAgent)
            {
                // With Azure AD support enabled, the probe targets the SignalR negotiate endpoint
                // instead, on the same scheme, host and port.
                fullUri = string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}/SessionRecordingSignalRApiService/signalr/negotiate", protocol, address, port);
            }
            Log.TraceMsg("Full uri in TestSRServerConnectivity: " + fullUri);
            try
            {
                // A malformed URI, or a scheme other than http or https, fails here or at the
                // cast, and the general catch then returns false.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(fullUri);
                // Timeout is in milliseconds (20 seconds). A timeout raises a WebException with no
                // Response, which returns false.
                webRequest.Timeout = 20000;
                webRequest.KeepAlive = false;
                WebResponse response = webRequest.GetResponse();
                response.Close();
                // Any successful response counts as reachable, whatever its body.
                success = true;
            }
            catch (WebException webEx)
            {
                // This WebException is expected error in our test case, as our rem address will never respond with an expected value.
                // When webEx.Response is not null, it means we tried to get an invalid string from valid URL. 
                // Since server's response status code will not be open, the change below includes: 
                // (i) it checks that webEx.Response is not null. the webEx.Response is a partial request server's response. 
                // (ii) if webEx.Response is null, then that means we did not get a response and the Uri is unreachable
                // (iii) verify the request when the status code is less than or equal to 500 to make sure it is not a server side error
                // (iv) it sets success as true when destination host is reachable, the URL is properly configured, and the server is not returning a code over 500.
                if (webEx.Response == null)
                {
                    return success;
                }
                // Example: 401, 404 and 500 count as reachable; 502 and 503 do not.
                int getStatusCode = (int)((HttpWebResponse)webEx.Response).StatusCode;
                // The error response is closed before the status check, so it is released on both
                // branches.
                webEx.Response.Close();
                if (getStatusCode <= 500)
                {
                    success = true;
                    Log.TraceMsg("Status code in WebException: " + getStatusCode.ToString(CultureInfo.CurrentCulture));
                }
                else
                {
                    Log.TraceException(webEx);
                }
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
            }

            return success;
        }


        /// <summary>
        /// BackgroundWorker raises this after DoWork ends, so Testing is cleared and
        /// TestAddressCanExecute can pass again.
        /// </summary>
        private void TestAddressExecuteComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            CurrentSRServerAddress.Testing = false;
        }

        /// <summary>
        /// returns true if not empty, returns false if blank 
        /// </summary>
        public static bool ValidateNotEmpty(string address)
        {
            if (address == null)
            {
                return false;
            }
            // Whitespace-only input such as "  " trims to empty and counts as blank.
            address = address.Trim();

            return !string.IsNullOrEmpty(address);
        }

       
        /// <summary>
        /// makes a list of options viewmodels to be used in the UI
        /// adds in Azure checkbox option
        /// </summary>
        private static IEnumerable<OptionViewModel> CreateListOfOptions(SRDataModel dataModel)
        {
            var srAgentOptions = new List<OptionViewModel>();
            // Each call builds a new option bound to the data model's Azure AD flag and its user
            // preference, and also stores it in the static field.
            _srAzureADSupportEnabledOption = new OptionViewModel(
                              () => dataModel.EnableSRAzureADSupportForAgent,
                              PageStrings.SRAgentConfigPage_Checkbox_EnableAzureADSupport,
                              PageStrings.SRAgentConfigPage_Checkbox_EnableAzureADSupport_Description,
                              dataModel,
                              UserPrefs.EnableSRAzureADSupportForAgent);
            srAgentOptions.Add(_srAzureADSupportEnabledOption);

            return srAgentOptions;
        }
        public override bool GetPageState()
        {
            // With no agent group, the page is enabled for any Install run. With one, it is
            // enabled only for an Install run in which the agent is selected and not already
            // installed.
            return (SRAgent == null)
                ? InstallationEnvironment.InstallationMode == InstallMode.Install
                : (InstallationEnvironment.InstallationMode == InstallMode.Install && SRAgent.IsSelected
                && SRAgent.ComponentGroup.InstallationStatus(false) != InstallState.Installed);
        }
        public override Result PageActivate(WizardOperation action)
        {
            return base.PageActivate(action);
        }
    }
}

/*
 * Runs the firewall page of the wizard, where the user picks automatic or manual port setup.
 * Automatic keeps no field of its own but reads and writes the data model's
 * AutomaticFirewallConfig, and handlers keep Manual as its opposite. WindowsFirewallEnabled is
 * read from FirewallConfiguration at construction and again on each activation, and turning it off
 * forces Automatic off. The page's Enabled state is recomputed whenever the firewall option list
 * changes, and the print command writes the ports to a text file and opens it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Text;
using System.IO;
using System.Windows.Input;
using Obrotro.MetaInstaller.Exceptions;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.Vda.ComponentGroups;
using Obrotro.MetaInstaller.Vda.Components;
using Obrotro.MetaInstaller.WizardFramework;
using Obrotro.MetaInstaller.RemotePC.ComponentGroups;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public class FirewallPageViewModel : BasePageViewModel
    {
        /// <summary>
        ///     Firewall ports manually openned
        /// </summary>
        private bool _manual;

        /// <summary>
        ///     Windows Firewall status.
        /// </summary>
        private bool _windowsFirewallEnabled;

        /// <summary>
        /// Automatic firewall configuration screen reader text
        /// </summary>
        private string _firewallAutomaticDescription;

        public FirewallPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel) : base(mainWindowViewModel, dataModel)
        {
            PrintCommand = new SimpleParameterCommand(PrintExecute);

            // These handlers tie the properties together: the data model's flag feeds Automatic,
            // and Manual and Automatic are each kept the negation of the other.
            RegisterOnPropertyChangedHandler(
                () => BaseDataModel.AutomaticFirewallConfig,
                () =>
                {
                    Automatic = BaseDataModel.AutomaticFirewallConfig;
                }
                );

            RegisterOnPropertyChangedHandler(
                () => Manual,
                () =>
                {
                    Automatic = !Manual;
                }
                );

            RegisterOnPropertyChangedHandler(
                () => Automatic,
                () =>
                {
                    Manual = !Automatic;
                }
                );

            // Only false is assigned here, and the Automatic setter throws only for true, so this
            // branch cannot throw.
            RegisterOnPropertyChangedHandler(
                () => WindowsFirewallEnabled,
                () =>
                {
                    if (!WindowsFirewallEnabled)
                    {
                        Automatic = false;
                    }
                }
                );

            // GetPageState is re-evaluated whenever firewall options are added or removed.
            dataModel.FirewallOptions.CollectionChanged += (sender, args) => { Enabled = GetPageState(); };

            using (var config = new FirewallConfiguration())
            {
                // The firewall counts as enabled if it is on or its service is running; the using
                // block disposes the configuration object.
                WindowsFirewallEnabled = config.IsFirewallEnabled || config.IsFirewallServiceRunning;
            }

            // On resume the saved ChangeFirewall choice is restored, otherwise automatic setup
            // follows the firewall status; a restored true while the firewall is off makes the
            // setter throw.
            Automatic = InstallationEnvironment.UserPrefs.InstallationResuming ? InstallationEnvironment.UserPrefs.ChangeFirewall : WindowsFirewallEnabled;
            Manual = !WindowsFirewallEnabled;

            PageTitle = PageStrings.FirewallPage_PageTitle;

            NavigationTitle = PageStrings.FirewallPage_NavigationTitle;

            // Only the first group of the three listed types is renamed, because the loop breaks
            // at the first match.
            foreach (var compGroup in BaseDataModel.ComponentGroups)
            {
                if (compGroup.ComponentGroup is XdsComponentGroup
                    || compGroup.ComponentGroup is RdsComponentGroup
                    || compGroup.ComponentGroup is RemotePCComponentGroup)
                {

                    compGroup.FirewallName = PageStrings.ConfigureVdaPage_BrokerName;
                    break;
                }
            }
        }

        /// <summary>
        /// Writes one block per option: its name, then "TCP: 80,443" and a UDP line only when those
        /// lists are non-empty, then a blank line. FirewallPorts.txt in the log folder is
        /// overwritten in UTF-8 and then opened. Errors are reported, not rethrown.
        /// </summary>
        private void PrintExecute(object o)
        {
            var result = new StringBuilder();
            try
            {
                foreach (var firewallOption in FirewallOptions)
                {
                    result.Append(firewallOption.FirewallName);
                    result.Append(Environment.NewLine);
                    if (firewallOption.TcpPorts.Count != 0)
                    {
                        result.Append("TCP: ");
                        for (int i = 0; i < firewallOption.TcpPorts.Count; i++)
                        {
                            result.Append(firewallOption.TcpPorts[i]);
                            if (i != firewallOption.TcpPorts.Count - 1)
                            {
                                result.Append(',');
                            }
                        }
                        result.Append(Environment.NewLine);
                    }
                    if (firewallOption.UdpPorts.Count != 0)
                    {
                        result.Append("UDP: ");
                        for (int i = 0; i < firewallOption.UdpPorts.Count; i++)
                        {
                            result.Append(firewallOption.UdpPorts[i]);
                            if (i != firewallOption.UdpPorts.Count - 1)
                            {
                                result.Append(',');
                            }
                        }
                        result.Append(Environment.NewLine);
                    }
                    result.Append(Environment.NewLine);
                }

                var printPortsFileName = Path.Combine(Log.DefaultLogPath, "FirewallPorts.txt");
                using (var firewallPorts = new StreamWriter(printPortsFileName, false, Encoding.UTF8))
                {
                    firewallPorts.Write(result.ToString());
                }
                CoreUtilities.RunProcessAsync(printPortsFileName, null, true);
            }
            catch (Exception ex)
            {
                CoreUtilities.ReportError(ex);
            }
        }

        public ICommand PrintCommand { get; private set; }

        /// <summary>
        /// Setting true while Windows Firewall is off throws MetaInstallerException with code
        /// "FirewallDisabled"; setting false is always accepted.
        /// </summary>
        public bool Automatic
        {
            get
            {
                return BaseDataModel.AutomaticFirewallConfig;
            }
            set
            {
                // We actually shouldn't throw here but because of MVVM we have to...
                if (value)
                {
                    if (!WindowsFirewallEnabled)
                        throw new MetaInstallerException("Cannot configure firewall automatically because Windows Firewall is disabled.", "FirewallDisabled");
                }

                OnPropertyChanged(() => BaseDataModel.AutomaticFirewallConfig, value, () => Automatic);
            }
        }

        public bool Manual
        {
            get { return _manual; }
            set
            {
                OnPropertyChanged(ref _manual, value, () => Manual);
            }
        }

        public string FirewallAutomaticDescription
        {
            get { return _firewallAutomaticDescription; }
            set
            {
                OnPropertyChanged(ref _firewallAutomaticDescription, value, () => FirewallAutomaticDescription);
            }
        }

        public ObservableCollection<IFirewallOptionViewModel> FirewallOptions
        {
            get { return BaseDataModel.FirewallOptions; }
        }

        public bool WindowsFirewallEnabled
        {
            get { return _windowsFirewallEnabled; }
            set
            {
                OnPropertyChanged(ref _windowsFirewallEnabled, value, () => WindowsFirewallEnabled);
            }
        }
        
        /// <inheritdoc />
        public override Result PageActivate(WizardOperation action)
        {
            // The base result is ignored, and this method always returns Success.
            base.PageActivate(action);

            using (var config = new FirewallConfiguration())
            {               
                // Re-read on each activation so that firewall changes since construction are
                // picked up; the description text follows the new status.
                WindowsFirewallEnabled = config.IsFirewallEnabled || config.IsFirewallServiceRunning;
                FirewallAutomaticDescription = WindowsFirewallEnabled ? PageStrings.FirewallPage_Automatic_Enabled_Supplimental : PageStrings.FirewallPage_Automatic_Disabled;
            }
            return Result.Success;
        }

        /// <summary>
        /// Enabled only when there is at least one firewall option, the mode is New, the run is not
        /// resuming, and the ICA management component can install here. That component is
        /// IcaManagementTS when ServerVdaInstallation is true, otherwise IcaManagementWS.
        /// </summary>
        public override bool GetPageState()
        {
            InstallableComponent icaMgmtWS;
            if (Obrotro.MetaInstaller.Vda.Components.IcaManagementWS.ServerVdaInstallation)
            {
                icaMgmtWS = InstallationEnvironment.Manager.GetComponent<IcaManagementTS>();
            }
            else
            {
                icaMgmtWS = InstallationEnvironment.Manager.GetComponent<IcaManagementWS>();
            }
            return (BaseDataModel.FirewallOptions.Count != 0) &&
                   (InstallationEnvironment.InstallationMode == InstallMode.New) &&
                   (!InstallationEnvironment.UserPrefs.InstallationResuming) &&
                   (icaMgmtWS.CanInstallOnThisMachine());
        }
    }
}

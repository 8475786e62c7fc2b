namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    using Microsoft.Win32;

    using Obrotro.MetaInstaller.Server.Components;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.WizardFramework;

    /// <summary>
    /// What the user chose (on the pages or the command line) and what the wizard keeps between its pages and
    /// across a restart (<see cref="Metadata"/>), with the defaults the pages start from.
    /// </summary>
    public class InstallerUserPrefs
    {
        private const string RunOnceKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";

        private static readonly string[] VirtualMachineMakers =
        {
            "VMware", "Virtual", "Xen", "QEMU", "KVM", "Hyper-V", "Parallels", "Amazon EC2", "Google Compute Engine", "Nutanix", "OpenStack"
        };

        public InstallerUserPrefs()
        {
            this.ApplicationType = MetaInstallerApplication.MetainstallerApplicationType.None;
            this.ChangeFirewall = true;
            this.ConfigureSPAPorts = true;
            this.ConfigureUpsServerPrinterPorts = true;
            this.ControllerNames = string.Empty;
            this.FarmGuid = string.Empty;
            this.InstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Obrotro");
            this.InstallSRPolicyConsole = true;
            this.InstallSRServer = true;
            this.InstallSRLogging = true;
            this.InstallSRDatabase = true;
            this.IsNewDirectorAvailable = File.Exists(Path.Combine(InstallationEnvironment.CDRoot, DMCComponent.NewFeaturesPackagePath));
            this.IsNewMonitoringServiceAvailable = File.Exists(Path.Combine(InstallationEnvironment.CDRoot, MonitoringServiceComponent.NewFeaturesPackagePath));
            this.IsVirtualMachine = DetectVirtualMachine();
            this.LicenseServerTelemetryData = LicenseServerTelemetryData.None;
            this.Metadata = new List<object>();
            this.PreselectedComponents = new List<IInstallableComponentGroup>();
            this.RendezvousProxyConfig = string.Empty;
            this.SRDatabaseFailoverPartner = string.Empty;
            this.SRDatabaseInstanceName = string.Empty;
            this.SRDatabaseName = "ObrotroSessionRecording";
            this.SRLoggingDatabaseFailoverPartner = string.Empty;
            this.SRLoggingDatabaseName = "ObrotroSessionRecordingLogging";
            this.SRPortForAgent = PageStrings.SRAgentConfigPage_Add_Port_HTTPS;
            this.SRProtocolForAgent = PageStrings.SRAgentConfigPage_Dropdown_Protocol_HTTPS;
            this.SRServerNameForAgent = string.Empty;
            this.SRSQLPassword = string.Empty;
            this.SRSQLUserName = string.Empty;
            this.VdaEnvironmentMode = VdaEnvironment.XDS;
            this.VdaServiceStartType = new List<string>();
            this.WcfPort = 80;
            this.WemAgentPort = 8286;
            this.WemCachedDataSyncPort = 8288;
            this.WemCloudConnectors = string.Empty;
            this.WemInfrastructure = WemInfrastructureType.Unknown;
            this.WemServerNames = string.Empty;
        }

        /// <summary>Gets or sets the edition the VDA is installed for.</summary>
        public MetaInstallerApplication.MetainstallerApplicationType ApplicationType { get; set; }

        /// <summary>Gets or sets a value indicating whether the installer opens the firewall ports itself.</summary>
        public bool ChangeFirewall { get; set; }

        public bool ConfigureSPAPorts { get; set; }

        public bool ConfigureScreenSharingPorts { get; set; }

        public bool ConfigureUdpPorts { get; set; }

        public bool ConfigureUpsServerPrinterPorts { get; set; }

        /// <summary>Gets or sets the port the Connector reaches the Delivery Controllers on (null: 443).</summary>
        public int? ConnectorPort { get; set; }

        /// <summary>Gets or sets how the VDA finds its controllers, counted from 1.</summary>
        public int ControllerAddressType { get; set; }

        /// <summary>Gets or sets the controllers' names, separated by spaces.</summary>
        public string ControllerNames { get; set; }

        public bool EnableForcedSRLogging { get; set; }

        public bool EnableSQLServerAuthentication { get; set; }

        public bool EnableSRAzureADSupportForAgent { get; set; }

        public bool EnableSRLogging { get; set; }

        public bool EnableUpl { get; set; }

        /// <summary>Gets or sets the site the VDA registers with, when found in Active Directory.</summary>
        public string FarmGuid { get; set; }

        public bool IgnoreSiteTestFailure { get; set; }

        public bool InstallMonitorNewFeatures { get; set; }

        /// <summary>Gets or sets the folder the product packages are installed in (their INSTALLDIR).</summary>
        public string InstallPath { get; set; }

        public bool InstallRemoteAssistance { get; set; }

        public bool InstallSRDatabase { get; set; }

        public bool InstallSRLogging { get; set; }

        public bool InstallSRPolicyConsole { get; set; }

        public bool InstallSRServer { get; set; }

        public bool InstallSqlServer { get; set; }

        /// <summary>Gets or sets a value indicating whether this run continues one that restarted the machine.</summary>
        public bool InstallationResuming { get; set; }

        /// <summary>Gets or sets a value indicating whether the media carries the newer Director.</summary>
        public bool IsNewDirectorAvailable { get; set; }

        /// <summary>Gets or sets a value indicating whether the media carries the newer Monitoring service.</summary>
        public bool IsNewMonitoringServiceAvailable { get; set; }

        /// <summary>Gets or sets a value indicating whether the machine is a virtual machine (detected by default).</summary>
        public bool IsVirtualMachine { get; set; }

        public LicenseServerTelemetryData LicenseServerTelemetryData { get; set; }

        /// <summary>
        /// Gets what the wizard keeps for a resumed run (the progress page stores its
        /// <see cref="WizardFramework.WizardState"/> here).
        /// </summary>
        public IList<object> Metadata { get; private set; }

        /// <summary>Gets or sets a value indicating whether the installer must not restart the machine.</summary>
        public bool NoReboot { get; set; }

        public int NumControllerFailedToConnect { get; set; }

        public bool OptionalComponentAPPvComponent { get; set; }

        public bool OptionalComponentCtxBackup { get; set; }

        public bool OptionalComponentMcsIoComponent { get; set; }

        public bool OptionalComponentRendezvousV2 { get; set; }

        public bool OptionalComponentUplComponent { get; set; }

        public bool OptionalComponentUpmComponent { get; set; }

        public bool OptionalComponentUpmVdaPluginComponent { get; set; }

        public bool OptionalComponentVdaUpgradeAgentComponent { get; set; }

        public bool OptionalComponentWemAgent { get; set; }

        /// <summary>Gets the groups chosen before the wizard (command line or launcher tile).</summary>
        public ICollection<IInstallableComponentGroup> PreselectedComponents { get; private set; }

        public bool RemoveAppDiskAck { get; set; }

        public bool RemovePvdAck { get; set; }

        /// <summary>Gets or sets the Rendezvous proxy (address:port).</summary>
        public string RendezvousProxyConfig { get; set; }

        /// <summary>Gets or sets a value indicating whether a VDA removal is retried after a restart.</summary>
        public bool RetryRemoveVDA { get; set; }

        public string SRDatabaseFailoverPartner { get; set; }

        public string SRDatabaseInstanceName { get; set; }

        public string SRDatabaseName { get; set; }

        public string SRLoggingDatabaseFailoverPartner { get; set; }

        public string SRLoggingDatabaseName { get; set; }

        public string SRPortForAgent { get; set; }

        public string SRProtocolForAgent { get; set; }

        /// <summary>Gets or sets the SQL Server password, encrypted (<see cref="CoreUtilities.Encrypt"/>).</summary>
        public string SRSQLPassword { get; set; }

        public string SRSQLUserName { get; set; }

        public string SRServerNameForAgent { get; set; }

        public bool UserOverridenMediaFeature { get; set; }

        public VdaEnvironment VdaEnvironmentMode { get; set; }

        /// <summary>
        /// Gets the start types of the VDA services stopped for an upgrade, as "service;StartMode", to be restored after it.
        /// </summary>
        public IList<string> VdaServiceStartType { get; private set; }

        /// <summary>Gets or sets the port the VDA and the controllers talk on.</summary>
        public int? WcfPort { get; set; }

        /// <summary>Gets or sets the enrollment token of a VDA that connects out over web sockets (validated on the controller page).</summary>
        public string WebSocketToken { get; set; }

        public bool WemAddFirewallRules { get; set; }

        public int WemAgentPort { get; set; }

        public int WemCachedDataSyncPort { get; set; }

        /// <summary>Gets or sets the Cloud Connectors of the WEM service, separated by spaces.</summary>
        public string WemCloudConnectors { get; set; }

        public WemInfrastructureType WemInfrastructure { get; set; }

        /// <summary>Gets or sets the on-premises WEM infrastructure server.</summary>
        public string WemServerNames { get; set; }

        /// <summary>
        /// Gets the file that keeps the preferences across the restart an installation needs.
        /// </summary>
        private static string RestartFilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotro", "MetaInstaller Restart.xml"); }
        }

        /// <summary>
        /// Before the restart an installation needs: keeps these preferences (the <see cref="WizardState"/>s of
        /// <see cref="Metadata"/> with them) and the command-line names of <paramref name="selectedGroups"/> in a file
        /// (encrypted, as it may hold secrets), and registers the running setup to run once after the restart.
        /// </summary>
        public void SaveForRestart(IEnumerable<IInstallableComponentGroup> selectedGroups)
        {
            var root = new XElement(
                "InstallerUserPrefs",
                from property in SimpleProperties()
                let value = property.GetValue(this)
                where value != null
                select new XElement(property.Name, TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value)),
                selectedGroups.Select(group => new XElement("Group", group.CommandLineName)),
                this.VdaServiceStartType.Select(startType => new XElement("VdaServiceStartType", startType)),
                this.Metadata.OfType<WizardState>().Select(state => new XElement(
                    "WizardState",
                    state.Pages.Select(page => new XElement("Page", page)),
                    state.Prerequisites.Select(prerequisite => new XElement("Prerequisite", prerequisite)))));

            Directory.CreateDirectory(Path.GetDirectoryName(RestartFilePath));
            File.WriteAllText(RestartFilePath, CoreUtilities.Encrypt(root.ToString()));
            using (var key = Registry.LocalMachine.CreateSubKey(RunOnceKey))
            {
                key.SetValue("Obrotro MetaInstaller", "\"" + Process.GetCurrentProcess().MainModule.FileName + "\"");
            }

            Log.TraceMsg("Kept the installation's preferences for the restart in {0}.", RestartFilePath);
        }

        /// <summary>
        /// At the start after that restart: reads back what <see cref="SaveForRestart"/> kept (its groups, found among
        /// <paramref name="groups"/>, become the <see cref="PreselectedComponents"/>), sets
        /// <see cref="InstallationResuming"/> and deletes the file. Does nothing when there is no such file.
        /// </summary>
        public void ResumeAfterRestart(IEnumerable<IInstallableComponentGroup> groups)
        {
            if (!File.Exists(RestartFilePath))
            {
                return;
            }

            var text = CoreUtilities.Decrypt(File.ReadAllText(RestartFilePath));
            File.Delete(RestartFilePath);
            if (text.Length == 0)
            {
                Log.TraceErr("The preferences kept for the restart cannot be read; the installation is not resumed.");
                return;
            }

            var root = XElement.Parse(text);
            foreach (var property in SimpleProperties())
            {
                var element = root.Element(property.Name);
                property.SetValue(this, element == null ? null : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(element.Value));
            }

            var names = root.Elements("Group").Select(element => element.Value).ToList();
            foreach (var group in groups.Where(group => names.Contains(group.CommandLineName)))
            {
                this.PreselectedComponents.Add(group);
            }

            foreach (var element in root.Elements("VdaServiceStartType"))
            {
                this.VdaServiceStartType.Add(element.Value);
            }

            foreach (var element in root.Elements("WizardState"))
            {
                var state = new WizardState();
                element.Elements("Page").ToList().ForEach(page => state.Pages.Add(page.Value));
                element.Elements("Prerequisite").ToList().ForEach(prerequisite => state.Prerequisites.Add(prerequisite.Value));
                this.Metadata.Add(state);
            }

            this.InstallationResuming = true;
            Log.TraceMsg("Resuming the installation that the restart interrupted.");
        }

        /// <summary>
        /// Gets the preferences kept as text: those with a public setter and a type that converts from a string.
        /// </summary>
        private static IEnumerable<PropertyInfo> SimpleProperties()
        {
            return typeof(InstallerUserPrefs).GetProperties()
                .Where(property => property.GetSetMethod() != null && TypeDescriptor.GetConverter(property.PropertyType).CanConvertFrom(typeof(string)));
        }

        private static bool DetectVirtualMachine()
        {
            try
            {
                using (var bios = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
                {
                    if (bios == null)
                    {
                        return false;
                    }

                    var maker = (bios.GetValue("SystemManufacturer") as string ?? string.Empty) + " " + (bios.GetValue("SystemProductName") as string ?? string.Empty);
                    return VirtualMachineMakers.Any(name => maker.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
                }
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot tell whether this is a virtual machine: {0}", ex.Message);
                return false;
            }
        }
    }
}

namespace Obrotro.MetaInstaller.Vda.Components
{
    using System.Collections.Generic;

    /// <summary>
    /// The single-session VDA (ICA stack for Windows desktops).
    /// </summary>
    public class IcaManagementWS : InstallableComponent
    {
        public IcaManagementWS(InstallationManager manager)
            : base(manager, "Obrotro Virtual Delivery Agent (single-session)", @"x64\Virtual Desktop Components\IcaWS_x64.msi", "{0CFE02AF-F78E-4C23-89F7-39A46C62EEEF}", "{170EA12E-1348-45FB-A9DA-02824159B689}")
        {
        }

        /// <summary>
        /// Gets a value indicating whether the VDA is installed on a server release (multi-session, <see cref="IcaManagementTS"/>).
        /// </summary>
        public static bool ServerVdaInstallation
        {
            get { return InstallationEnvironment.IsServerOS; }
        }

        public override int EstimatedInstallSeconds
        {
            get { return 300; }
        }

        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsWorkstationWin10OrLater;
        }

        protected override void AddInstallProperties(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            properties["ENABLE_REAL_TIME_TRANSPORT"] = prefs.ConfigureUdpPorts ? "1" : "0";
            properties["ENABLE_SCREEN_SHARING"] = prefs.ConfigureScreenSharingPorts ? "1" : "0";
            properties["ENABLE_REMOTE_ASSISTANCE"] = prefs.InstallRemoteAssistance ? "1" : "0";
            properties["VDA_ENVIRONMENT"] = prefs.VdaEnvironmentMode.ToString();
            properties["CLOUD_VDA"] = prefs.ApplicationType == MetaInstallerApplication.MetainstallerApplicationType.CloudVda ? "1" : "0";
        }
    }
}

/*
 * Shared base of the multi-session and single-session ICA packages. It fixes the install-time
 * estimate and turns user preferences into MSI properties. The subclasses supply each package's
 * identity and the machine check.
 */
namespace Obrotro.MetaInstaller.Vda.Components
{
    using System.Collections.Generic;

    /// <summary>
    /// The ICA stack of the VDA: what the multi-session (<see cref="IcaManagementTS"/>) and single-session
    /// (<see cref="IcaManagementWS"/>) packages share.
    /// </summary>
    public abstract class IcaManagement : InstallableComponent
    {
        protected IcaManagement(InstallationManager manager, string name, string packagePath, string productCode, string upgradeCode)
            : base(manager, name, packagePath, productCode, upgradeCode)
        {
        }

        /// <summary>
        /// Fixed at 300 seconds whatever the machine or preferences.
        /// </summary>
        public override int EstimatedInstallSeconds
        {
            get { return 300; }
        }

        /// <summary>
        /// The indexer assignments overwrite any value already in the dictionary, and each flag is
        /// written as "1" or "0", so every key is always present.
        /// </summary>
        protected override void AddInstallProperties(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            properties["ENABLE_REAL_TIME_TRANSPORT"] = prefs.ConfigureUdpPorts ? "1" : "0";
            properties["ENABLE_SCREEN_SHARING"] = prefs.ConfigureScreenSharingPorts ? "1" : "0";
            properties["ENABLE_REMOTE_ASSISTANCE"] = prefs.InstallRemoteAssistance ? "1" : "0";
            // The enum member's name is passed as it stands.
            properties["VDA_ENVIRONMENT"] = prefs.VdaEnvironmentMode.ToString();
            // This is "1" only when the application type is CloudVda; every other type gives "0".
            properties["CLOUD_VDA"] = prefs.ApplicationType == MetaInstallerApplication.MetainstallerApplicationType.CloudVda ? "1" : "0";
        }
    }
}

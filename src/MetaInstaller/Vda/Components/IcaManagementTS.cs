namespace Obrotro.MetaInstaller.Vda.Components
{
    using System.Collections.Generic;

    /// <summary>
    /// The multi-session VDA (ICA stack for Windows servers).
    /// </summary>
    public class IcaManagementTS : InstallableComponent
    {
        public IcaManagementTS(InstallationManager manager)
            : base(manager, "Obrotro Virtual Delivery Agent (multi-session)", @"x64\Virtual Desktop Components\IcaTS_x64.msi", "{988BA47B-F9A6-4182-8AD4-F5776F896880}", "{30624228-14B6-441E-B666-9519457266C4}")
        {
        }

        public override int EstimatedInstallSeconds
        {
            get { return 300; }
        }

        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2016OrLater;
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

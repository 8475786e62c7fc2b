namespace Obrotro.MetaInstaller.Server.Components
{
    /// <summary>
    /// The Monitoring service of the Delivery Controller. The media also carries the newer (Current Release)
    /// service, installed instead when the user asks for the new monitoring features.
    /// </summary>
    public class MonitoringServiceComponent : CurrentReleaseComponent
    {
        /// <summary>
        /// The newer service's package, relative to the media root.
        /// </summary>
        internal const string NewFeaturesPackagePath = @"x64\Delivery Controller\MonitorService_CR_x64.msi";

        public MonitoringServiceComponent(InstallationManager manager)
            : base(
                manager,
                "Obrotro Monitoring Service",
                @"x64\Delivery Controller\MonitorService_x64.msi",
                NewFeaturesPackagePath,
                "{FC38C70F-40C5-40C3-84ED-129071D6D69B}",
                "{DB27EB69-0DB0-4011-96A0-326745C372F4}",
                prefs => prefs.IsNewMonitoringServiceAvailable)
        {
        }
    }
}

namespace Obrotro.MetaInstaller.Server.Components
{
    /// <summary>
    /// The Monitoring service of the Delivery Controller. The media also carries the newer (Current Release)
    /// service, installed instead when the user asks for the new monitoring features.
    /// </summary>
    public class MonitoringServiceComponent : InstallableComponent
    {
        /// <summary>
        /// The newer service's package, relative to the media root.
        /// </summary>
        internal const string NewFeaturesPackagePath = @"x64\Delivery Controller\MonitorService_CR_x64.msi";

        public MonitoringServiceComponent(InstallationManager manager)
            : base(manager, "Obrotro Monitoring Service", @"x64\Delivery Controller\MonitorService_x64.msi", "{FC38C70F-40C5-40C3-84ED-129071D6D69B}", "{DB27EB69-0DB0-4011-96A0-326745C372F4}")
        {
        }

        /// <summary>
        /// Gets a value indicating whether a Current Release service (newer than this media's own) is installed.
        /// </summary>
        public bool ACRVersionInstalled
        {
            get
            {
                var installed = this.InstalledVersion;
                return installed != null && installed > new MsiVersion(InstallationManager.ReleaseVersion);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the newer service on this media (or a later one) is installed.
        /// </summary>
        public bool IsLatestCRInstalled
        {
            get
            {
                var installed = this.InstalledVersion;
                return installed != null && installed >= new MsiVersion(DMCComponent.CurrentReleaseVersion);
            }
        }

        public override string PackagePath
        {
            get { return this.InstallsNewFeatures ? NewFeaturesPackagePath : base.PackagePath; }
        }

        public override string Version
        {
            get { return this.InstallsNewFeatures ? DMCComponent.CurrentReleaseVersion : base.Version; }
        }

        private bool InstallsNewFeatures
        {
            get
            {
                var prefs = InstallationEnvironment.UserPrefs;
                return prefs != null && prefs.InstallMonitorNewFeatures && prefs.IsNewMonitoringServiceAvailable;
            }
        }

        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2016OrLater;
        }
    }
}

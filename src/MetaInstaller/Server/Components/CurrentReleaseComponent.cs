namespace Obrotro.MetaInstaller.Server.Components
{
    using System;

    /// <summary>
    /// A monitoring component (Director, the Monitoring service) whose media also carries a newer (Current Release)
    /// package, installed instead when the user asks for the new monitoring features.
    /// </summary>
    public abstract class CurrentReleaseComponent : InstallableComponent
    {
        /// <summary>
        /// The version of the newer packages.
        /// </summary>
        internal const string CurrentReleaseVersion = "7.43.0.0";

        private readonly string _newFeaturesPackagePath;
        private readonly Func<InstallerUserPrefs, bool> _newPackageAvailable;

        /// <param name="newFeaturesPackagePath">The newer package, relative to the media root.</param>
        /// <param name="newPackageAvailable">Whether the user's preferences say the newer package is on the media.</param>
        protected CurrentReleaseComponent(
            InstallationManager manager,
            string name,
            string packagePath,
            string newFeaturesPackagePath,
            string productCode,
            string upgradeCode,
            Func<InstallerUserPrefs, bool> newPackageAvailable)
            : base(manager, name, packagePath, productCode, upgradeCode)
        {
            this._newFeaturesPackagePath = newFeaturesPackagePath;
            this._newPackageAvailable = newPackageAvailable;
        }

        /// <summary>
        /// Gets a value indicating whether a Current Release version (newer than this media's own) is installed.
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
        /// Gets a value indicating whether the newer package on this media (or a later one) is installed.
        /// </summary>
        public bool IsLatestCRInstalled
        {
            get
            {
                var installed = this.InstalledVersion;
                return installed != null && installed >= new MsiVersion(CurrentReleaseVersion);
            }
        }

        public override string PackagePath
        {
            get { return this.InstallsNewFeatures ? this._newFeaturesPackagePath : base.PackagePath; }
        }

        public override string Version
        {
            get { return this.InstallsNewFeatures ? CurrentReleaseVersion : base.Version; }
        }

        private bool InstallsNewFeatures
        {
            get
            {
                var prefs = InstallationEnvironment.UserPrefs;
                return prefs != null && prefs.InstallMonitorNewFeatures && this._newPackageAvailable(prefs);
            }
        }

        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2016OrLater;
        }
    }
}

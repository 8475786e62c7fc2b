namespace Obrotro.MetaInstaller.Server.Components
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Director, the monitoring web console. The media also carries the newer (Current Release) Director, installed
    /// instead when the user asks for the new monitoring features.
    /// </summary>
    public class DMCComponent : InstallableComponent
    {
        /// <summary>
        /// The newer Director's package, relative to the media root.
        /// </summary>
        internal const string NewFeaturesPackagePath = @"x64\DesktopDirector\DirectorFrontEnd_CR_x64.msi";

        /// <summary>
        /// The version of the newer Director.
        /// </summary>
        internal const string CurrentReleaseVersion = "7.43.0.0";

        public DMCComponent(InstallationManager manager)
            : base(manager, "Obrotro Director", @"x64\DesktopDirector\DirectorFrontEnd_x64.msi", "{4F471131-FA73-4E0A-ACB0-DE1839B81025}", "{A72166E9-7BFD-40C0-82FD-ABDB274600B6}")
        {
        }

        /// <summary>
        /// Gets the release name of the newer Director.
        /// </summary>
        public string BrandingVersion
        {
            get { return "2411"; }
        }

        /// <summary>
        /// Gets a value indicating whether a Current Release Director (newer than this media's own) is installed.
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
        /// Gets a value indicating whether the newer Director on this media (or a later one) is installed.
        /// </summary>
        public bool IsLatestCRInstalled
        {
            get
            {
                var installed = this.InstalledVersion;
                return installed != null && installed >= new MsiVersion(CurrentReleaseVersion);
            }
        }

        /// <summary>
        /// Gets the address Director is opened at on this machine.
        /// </summary>
        public string DirectorUrl
        {
            get { return "http://" + LocalHostName() + "/Director"; }
        }

        public override string PackagePath
        {
            get { return this.InstallsNewFeatures ? NewFeaturesPackagePath : base.PackagePath; }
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
                return prefs != null && prefs.InstallMonitorNewFeatures && prefs.IsNewDirectorAvailable;
            }
        }

        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2016OrLater;
        }

        protected override void AddInstallProperties(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            properties["CONTROLLERS"] = prefs.ControllerNames;
        }

        private static string LocalHostName()
        {
            try
            {
                var host = Dns.GetHostName();
                var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                return string.IsNullOrEmpty(domain) || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase) ? host : host + "." + domain;
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the machine's name: {0}", ex.Message);
                return "localhost";
            }
        }
    }
}

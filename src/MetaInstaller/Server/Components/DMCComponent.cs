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
    public class DMCComponent : CurrentReleaseComponent
    {
        /// <summary>
        /// The newer Director's package, relative to the media root.
        /// </summary>
        internal const string NewFeaturesPackagePath = @"x64\DesktopDirector\DirectorFrontEnd_CR_x64.msi";

        public DMCComponent(InstallationManager manager)
            : base(
                manager,
                "Obrotro Director",
                @"x64\DesktopDirector\DirectorFrontEnd_x64.msi",
                NewFeaturesPackagePath,
                "{4F471131-FA73-4E0A-ACB0-DE1839B81025}",
                "{A72166E9-7BFD-40C0-82FD-ABDB274600B6}",
                prefs => prefs.IsNewDirectorAvailable)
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
        /// Gets the address Director is opened at on this machine.
        /// </summary>
        public string DirectorUrl
        {
            get { return "http://" + LocalHostName() + "/Director"; }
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

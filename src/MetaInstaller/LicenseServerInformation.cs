namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    using Microsoft.Win32;

    using Obrotro.MetaInstaller.Server.Components;

    /// <summary>
    /// Whether the site's license server and license files allow this release: the server's version, and the
    /// Subscription Advantage date each product license carries (the version field "yyyy.mmdd" of its INCREMENT
    /// line in the license files).
    /// </summary>
    public class LicenseServerInformation
    {
        /// <summary>
        /// Where the Delivery Controller keeps the site's licensing settings.
        /// </summary>
        internal const string LicensingKey = @"SOFTWARE\Obrotro\Licensing";

        /// <summary>
        /// The Subscription Advantage date this release needs.
        /// </summary>
        internal const string RequiredSADate = "2024.0201";

        private const string DefaultPort = "27000";
        private const string ExpressMarker = "EXPRESS";

        private static readonly MsiVersion MinimumLicenseServerVersion = new MsiVersion(11, 17, 2);

        /// <param name="address">The license server's name.</param>
        /// <param name="port">Its port.</param>
        /// <param name="serverVersion">Its version, or null when unknown.</param>
        /// <param name="currentFeature">The license feature the site uses, or null.</param>
        /// <param name="licenses">The licensed features with their Subscription Advantage dates ("yyyy.mmdd"), or null when the license files cannot be read.</param>
        public LicenseServerInformation(string address, string port, MsiVersion serverVersion, string currentFeature, IEnumerable<KeyValuePair<string, string>> licenses)
        {
            var licenseList = (licenses ?? Enumerable.Empty<KeyValuePair<string, string>>()).ToList();
            var productLicenses = licenseList.Where(l => !IsExpress(l.Key)).ToList();
            var best = productLicenses.OrderByDescending(l => l.Value, StringComparer.Ordinal).FirstOrDefault();
            var current = licenseList.FirstOrDefault(l => string.Equals(l.Key, currentFeature, StringComparison.OrdinalIgnoreCase));
            var named = !string.IsNullOrEmpty(address);

            this.LicenseServerAddress = address ?? string.Empty;
            this.LicenseServerPort = string.IsNullOrEmpty(port) ? DefaultPort : port;
            // A named license server whose version cannot be read is not taken as compatible.
            this.LicenseServerCompatible = !named || (serverVersion != null && serverVersion >= MinimumLicenseServerVersion);
            // With a named license server, the site's Express feature counts when no license file names a product license.
            this.ExpressLicense = productLicenses.Count == 0
                && (licenseList.Count > 0 || (named && IsExpress(currentFeature ?? string.Empty)));
            this.CurrentLicenseFeature = currentFeature ?? string.Empty;
            this.AvailableLicenseFeature = best.Key ?? string.Empty;
            this.AvailableLicenseSADate = best.Value ?? string.Empty;

            var saDate = current.Value ?? best.Value;
            this.SADate = saDate ?? Properties.Resources.UnknownSADate;
            this.SADateIncompatible = saDate != null && string.CompareOrdinal(saDate, RequiredSADate) < 0;
            // Nor are the licenses of a named license server whose license files cannot be read.
            this.LicensesCompatible = !(named && licenses == null) && (licenseList.Count == 0 || productLicenses.Any(l => string.CompareOrdinal(l.Value, RequiredSADate) >= 0));
        }

        public string LicenseServerAddress { get; private set; }

        public string LicenseServerPort { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the license server is recent enough for this release (true when unknown).
        /// </summary>
        public bool LicenseServerCompatible { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a product license is recent enough for this release (true when there are no license files,
        /// false when those of a named license server cannot be read).
        /// </summary>
        public bool LicensesCompatible { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the only licenses are Express licenses, which cannot be upgraded.
        /// </summary>
        public bool ExpressLicense { get; private set; }

        /// <summary>
        /// Gets the Subscription Advantage date of the site's license ("yyyy.mmdd"), or the text for an unknown date.
        /// </summary>
        public string SADate { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the site's Subscription Advantage date is older than this release needs.
        /// </summary>
        public bool SADateIncompatible { get; private set; }

        public string CurrentLicenseFeature { get; private set; }

        /// <summary>
        /// Gets the product license with the latest Subscription Advantage date in the license files.
        /// </summary>
        public string AvailableLicenseFeature { get; private set; }

        public string AvailableLicenseSADate { get; private set; }

        /// <summary>
        /// Reads the site's licensing settings (HKLM\SOFTWARE\Obrotro\Licensing) and the license files of its license server.
        /// </summary>
        internal static LicenseServerInformation Read()
        {
            string address = null;
            string port = null;
            string currentFeature = null;
            string folder = null;
            MsiVersion serverVersion = null;

            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(LicensingKey))
                {
                    if (key != null)
                    {
                        address = key.GetValue("LicenseServerName") as string;
                        port = Convert.ToString(key.GetValue("LicenseServerPort"), CultureInfo.InvariantCulture);
                        currentFeature = key.GetValue("ProductFeature") as string;
                        folder = key.GetValue("LicenseFilesFolder") as string;
                        MsiVersion.TryParse(key.GetValue("LicenseServerVersion") as string, out serverVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the licensing settings: {0}", ex.Message);
            }

            // A license server on this machine answers for itself.
            var localServer = InstallationEnvironment.Manager == null ? null : InstallationEnvironment.Manager.GetComponent<LicenseServerComponent>();
            if (localServer != null && localServer.AVersionIsInstalled)
            {
                address = string.IsNullOrEmpty(address) ? Environment.MachineName : address;
                serverVersion = serverVersion ?? localServer.InstalledVersion;
                folder = string.IsNullOrEmpty(folder) ? LicenseServerComponent.LicenseFilesFolder : folder;
            }

            return new LicenseServerInformation(address, port, serverVersion, currentFeature, ReadLicenses(folder));
        }

        private static bool IsExpress(string feature)
        {
            return feature.IndexOf(ExpressMarker, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <returns>The licenses, or null when no folder is known or it is missing or cannot be read.</returns>
        private static IEnumerable<KeyValuePair<string, string>> ReadLicenses(string folder)
        {
            var licenses = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }

            string[] files;
            try
            {
                files = Directory.GetFiles(folder, "*.lic");
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the license files in '{0}': {1}", folder, ex.Message);
                return null;
            }

            foreach (var file in files)
            {
                try
                {
                    foreach (var line in File.ReadAllLines(file))
                    {
                        // INCREMENT <feature> <vendor> <yyyy.mmdd> <expiry> <count> ...
                        var fields = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        DateTime date;
                        if (fields.Length >= 4
                            && (fields[0] == "INCREMENT" || fields[0] == "FEATURE")
                            && DateTime.TryParseExact(fields[3], "yyyy.MMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        {
                            licenses.Add(new KeyValuePair<string, string>(fields[1], fields[3]));
                        }
                    }
                }
                catch (IOException ex)
                {
                    Log.TraceMsg("Cannot read the license file {0}: {1}", file, ex.Message);
                }
            }

            return licenses;
        }
    }
}

namespace Obrotro.MetaInstaller.Server.Components
{
    using System;
    using System.Globalization;
    using System.IO;

    using Microsoft.Win32;

    /// <summary>
    /// The License Server, and the usage data it sends (Call Home, the customer experience programme, or none).
    /// </summary>
    public class LicenseServerComponent : InstallableComponent
    {
        private const string TelemetryKey = LicenseServerInformation.LicensingKey + @"\Telemetry";
        private const string TelemetryValue = "Mode";

        public LicenseServerComponent(InstallationManager manager)
            : base(manager, "Obrotro License Server", @"x64\Licensing\LicenseServer_x64.msi", "{8B2E2CB2-FD66-401B-8466-259DCE870230}", "{5392CBBB-E122-4E8B-931F-CF3F26BF5879}")
        {
        }

        /// <summary>
        /// Gets the folder the License Server reads license files from.
        /// </summary>
        internal static string LicenseFilesFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Obrotro\Licensing\MyFiles"); }
        }

        /// <summary>
        /// Gets a value indicating whether an older License Server is installed (and is upgraded by this run).
        /// </summary>
        public bool LicenseServerUpgrading
        {
            get { return this.InstallationStatus() == InstallState.Upgradeable; }
        }

        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2016OrLater;
        }

        /// <summary>
        /// Determines whether the License Server's usage data has been configured.
        /// </summary>
        public bool IsConfigured()
        {
            return ReadTelemetry() != null;
        }

        /// <summary>
        /// Takes the License Server's existing usage-data setting into the user's preferences.
        /// </summary>
        /// <returns>False when there is none.</returns>
        public bool GetConfig()
        {
            var mode = ReadTelemetry();
            LicenseServerTelemetryData data;
            if (mode == null || !Enum.TryParse(mode, true, out data))
            {
                return false;
            }

            if (InstallationEnvironment.UserPrefs != null)
            {
                InstallationEnvironment.UserPrefs.LicenseServerTelemetryData = data;
            }

            return true;
        }

        /// <summary>
        /// Sets the License Server's usage data to the user's choice.
        /// </summary>
        public void Configure(InstallationContext context)
        {
            var data = InstallationEnvironment.UserPrefs == null ? LicenseServerTelemetryData.None : InstallationEnvironment.UserPrefs.LicenseServerTelemetryData;
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(TelemetryKey))
                {
                    key.SetValue(TelemetryValue, data.ToString());
                }

                Log.TraceMsg("License Server usage data set to {0}.", data);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is IOException)
            {
                // The License Server works; only its usage-data setting is missing.
                var error = this.Failure(
                    string.Format(CultureInfo.CurrentCulture, "The usage data of {0} could not be set: {1}", this.Name, ex.Message),
                    0,
                    ex.ToString(),
                    null);
                if (context == null)
                {
                    throw error;
                }

                context.RecordNonfatalError(error);
            }
        }

        private static string ReadTelemetry()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(TelemetryKey))
                {
                    return key == null ? null : key.GetValue(TelemetryValue) as string;
                }
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the License Server's usage-data setting: {0}", ex.Message);
                return null;
            }
        }
    }
}

namespace Obrotro.MetaInstaller
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Linq;
    using Microsoft.Win32;
    using Obrotro.MetaInstaller.Components;

    /// <summary>
    /// Configures Call Home on this machine's Telemetry service. The settings are written where the service reads them
    /// (HKLM\SOFTWARE\Obrotro\Telemetry); the installer itself sends nothing over the network.
    /// </summary>
    public static class TelemetryHelper
    {
        private const string TelemetryKey = @"SOFTWARE\Obrotro\Telemetry";
        private const string CallHomeEnabledValue = "CallHomeEnabled";
        private const string PeriodicUploadEnabledValue = "PeriodicUploadEnabled";
        private const string UploadTokenValue = "UploadToken";

        /// <summary>
        /// Gets a value indicating whether this setup can configure Call Home here: the Telemetry service exists, or its
        /// component can be installed on this machine.
        /// </summary>
        public static bool CallHomeCanBeConfigured()
        {
            // Either condition is enough: an existing service is reconfigured in place, and
            // otherwise the component's own check decides whether it could be installed here
            // later.
            return CoreUtilities.DoesServiceExist(TelemetryServiceComponent.ServiceName)
                || InstallationEnvironment.Manager.GetComponent<TelemetryServiceComponent>().CanInstallOnThisMachine();
        }

        /// <summary>
        /// Checks the identity token the user pasted from the cloud sign-in page: it must have the form of a
        /// JSON Web Token and not be expired.
        /// </summary>
        public static bool ValidateIdentityToken(string identityToken)
        {
            // The payload is read only to check the token's shape and expiry; no claim in it is
            // used beyond that.
            XElement payload;
            // A false result from TryReadPayload means the string could not be read as a token,
            // and the method reports false instead of throwing.
            if (!JsonWebToken.TryReadPayload(identityToken, out payload))
            {
                Log.TraceMsg("The identity token is not a well-formed token.");
                return false;
            }

            if (JsonWebToken.IsExpired(payload))
            {
                Log.TraceMsg("The identity token has expired.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the token the Telemetry service uploads with: the validated identity token, which the service exchanges
        /// with the cloud when it uploads.
        /// </summary>
        public static string GetUploadTokenfromIdentityToken(string identityToken)
        {
            // Validation runs again here, so a caller that skipped ValidateIdentityToken gets an
            // ArgumentException rather than a bad token being stored.
            if (!ValidateIdentityToken(identityToken))
            {
                throw new ArgumentException("The identity token is not valid.", "identityToken");
            }

            // Only surrounding whitespace is removed; the token itself is passed on unchanged for
            // the service to exchange.
            return identityToken.Trim();
        }

        /// <summary>
        /// Turns Call Home on with the given upload token and restarts the Telemetry service so that it reads it.
        /// </summary>
        public static bool ConfigureCallHomeWithCisToken(string token)
        {
            // Null or empty input returns false before anything is written, so the registry and
            // the service are left as they were.
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            // LocalMachine scope lets any account on this machine, including the service's,
            // decrypt the value, while a copy taken to another machine cannot be decrypted; Base64
            // makes the bytes fit a string value.
            var protectedToken = Convert.ToBase64String(
                ProtectedData.Protect(Encoding.UTF8.GetBytes(token), null, DataProtectionScope.LocalMachine));

            using (var key = OpenTelemetryKey())
            {
                // All three values are written before the restart, because the service reads them
                // when it starts.
                key.SetValue(UploadTokenValue, protectedToken, RegistryValueKind.String);
                key.SetValue(CallHomeEnabledValue, 1, RegistryValueKind.DWord);
                key.SetValue(PeriodicUploadEnabledValue, 1, RegistryValueKind.DWord);
            }

            Log.TraceMsg("Call Home enabled for the Telemetry service.");
            RestartTelemetryService();
            return true;
        }

        /// <summary>
        /// Turns Call Home's periodic uploads off.
        /// </summary>
        public static void DisablePeriodicUploads()
        {
            // Turning uploads off also clears the enabled flag and the stored token, so a later
            // enable needs a new token.
            using (var key = OpenTelemetryKey())
            {
                key.SetValue(PeriodicUploadEnabledValue, 0, RegistryValueKind.DWord);
                key.SetValue(CallHomeEnabledValue, 0, RegistryValueKind.DWord);
                // The false argument makes a missing token value a no-op, so disabling twice does
                // not throw.
                key.DeleteValue(UploadTokenValue, false);
            }

            Log.TraceMsg("Call Home periodic uploads disabled.");
            RestartTelemetryService();
        }

        private static RegistryKey OpenTelemetryKey()
        {
            try
            {
                // On a 64-bit OS the 64-bit view is opened explicitly, so a 32-bit setup process
                // writes where a 64-bit service reads rather than into the redirected 32-bit view.
                using (var baseKey = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine,
                    Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default))
                {
                    // CreateSubKey opens the key if it exists and creates it otherwise; the
                    // returned key outlives the disposed base key and the caller must dispose it.
                    return baseKey.CreateSubKey(TelemetryKey);
                }
            }
            catch (NotImplementedException)
            {
                // Fallback when OpenBaseKey is not available on the running framework; this uses
                // the process's default registry view.
                return Registry.LocalMachine.CreateSubKey(TelemetryKey);
            }
        }

        private static void RestartTelemetryService()
        {
            var serviceName = TelemetryServiceComponent.ServiceName;
            // Without the service there is nothing to restart; the values stay in the registry
            // until a service reads them.
            if (!CoreUtilities.DoesServiceExist(serviceName))
            {
                return;
            }

            // A non-null result means the service did not stop, so no start is attempted and the
            // service keeps its old settings until its next start.
            var notStopped = CoreUtilities.StopServices(new[] { serviceName }, true);
            if (notStopped != null)
            {
                Log.TraceErr("The Telemetry service could not be stopped to apply the Call Home settings.");
                return;
            }

            try
            {
                // A failed start is logged but not thrown, so the caller still reports Call Home
                // as configured.
                CoreUtilities.StartService(serviceName);
            }
            catch (Exception ex)
            {
                Log.TraceErr("The Telemetry service could not be restarted: {0}", ex.Message);
            }
        }
    }
}

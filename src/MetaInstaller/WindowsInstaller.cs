namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    using Microsoft.Win32;

    /// <summary>
    /// Runs Windows Installer (msiexec.exe) and reads what it registers on the machine: the product's entry under
    /// HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{ProductCode} and the upgrade-code index under
    /// HKLM\SOFTWARE\Classes\Installer\UpgradeCodes.
    /// </summary>
    internal static class WindowsInstaller
    {
        internal const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        internal const string UpgradeCodesKey = @"SOFTWARE\Classes\Installer\UpgradeCodes";

        internal const int ErrorSuccess = 0;
        internal const int ErrorInstallUserExit = 1602;
        internal const int ErrorSuccessRebootInitiated = 1641;
        internal const int ErrorSuccessRebootRequired = 3010;

        internal const string MsiExec = "msiexec.exe";

        /// <summary>
        /// Starts <paramref name="fileName"/> (msiexec.exe is found on the search path) and waits for it.
        /// </summary>
        /// <returns>Its exit code.</returns>
        internal static int Run(string fileName, string arguments, string loggedArguments)
        {
            Log.TraceMsg("Running {0} {1}", fileName, loggedArguments);
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                Log.TraceMsg("{0} returned {1}", fileName, process.ExitCode);
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Gets the DisplayVersion registered under Uninstall\<paramref name="registrationKey"/>.
        /// </summary>
        /// <param name="exists">Set to whether the registration exists at all.</param>
        /// <returns>The version, or null when there is none.</returns>
        internal static string ReadDisplayVersion(string registrationKey, out bool exists)
        {
            exists = false;
            if (string.IsNullOrEmpty(registrationKey))
            {
                return null;
            }

            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey + "\\" + registrationKey))
                {
                    if (key == null)
                    {
                        return null;
                    }

                    exists = true;
                    return key.GetValue("DisplayVersion") as string;
                }
            }
            catch (Exception ex)
            {
                // No registry (or no right to read it): treated as not registered.
                Log.TraceMsg("Cannot read the registration {0}: {1}", registrationKey, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets the product codes registered under <paramref name="upgradeCode"/>, in registry order.
        /// </summary>
        internal static IList<string> RelatedProducts(string upgradeCode)
        {
            var products = new List<string>();
            var packed = PackGuid(upgradeCode);
            if (packed == null)
            {
                return products;
            }

            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(UpgradeCodesKey + "\\" + packed))
                {
                    if (key == null)
                    {
                        return products;
                    }

                    foreach (var name in key.GetValueNames())
                    {
                        var productCode = UnpackGuid(name);
                        if (productCode != null)
                        {
                            products.Add(productCode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the products of upgrade code {0}: {1}", upgradeCode, ex.Message);
            }

            return products;
        }

        /// <summary>
        /// Converts a GUID "{12345678-9ABC-DEF0-1234-56789ABCDEF0}" to the packed form Windows Installer uses as
        /// registry name: each part reversed, the last two parts byte by byte.
        /// </summary>
        /// <returns>The packed GUID, or null when <paramref name="guid"/> is not a GUID.</returns>
        internal static string PackGuid(string guid)
        {
            Guid parsed;
            if (string.IsNullOrEmpty(guid) || !Guid.TryParse(guid, out parsed))
            {
                return null;
            }

            var hex = parsed.ToString("N").ToUpperInvariant();
            var packed = new StringBuilder(32);
            packed.Append(Reverse(hex.Substring(0, 8)));
            packed.Append(Reverse(hex.Substring(8, 4)));
            packed.Append(Reverse(hex.Substring(12, 4)));
            for (var i = 16; i < 32; i += 2)
            {
                packed.Append(hex[i + 1]).Append(hex[i]);
            }

            return packed.ToString();
        }

        /// <summary>
        /// Converts a packed GUID back to "{12345678-9ABC-DEF0-1234-56789ABCDEF0}".
        /// </summary>
        /// <returns>The GUID, or null when <paramref name="packed"/> is not a packed GUID.</returns>
        internal static string UnpackGuid(string packed)
        {
            if (packed == null || packed.Length != 32)
            {
                return null;
            }

            var hex = new StringBuilder(32);
            hex.Append(Reverse(packed.Substring(0, 8)));
            hex.Append(Reverse(packed.Substring(8, 4)));
            hex.Append(Reverse(packed.Substring(12, 4)));
            for (var i = 16; i < 32; i += 2)
            {
                hex.Append(packed[i + 1]).Append(packed[i]);
            }

            Guid parsed;
            return Guid.TryParseExact(hex.ToString(), "N", out parsed) ? parsed.ToString("B").ToUpperInvariant() : null;
        }

        private static string Reverse(string text)
        {
            var chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }
}

// Stand-in for Windows Installer's msiexec.exe, for machines that have no Windows Installer (Linux under Mono).
// It installs nothing. It appends its command line to a log (the file named by MSIEXEC_STANDIN_LOG, else
// %TEMP%\msiexec-standin.log) and exits with 0; to play a failure, MSIEXEC_STANDIN_EXITCODE gives another exit code
// (then nothing is registered; Linux keeps only the low 8 bits of an exit code). On /i it registers the product as
// Windows Installer would, from the public properties the engine passes (MI_PRODUCTCODE, MI_PRODUCTNAME,
// MI_PRODUCTVERSION, MI_UPGRADECODE): the key HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{ProductCode}
// and the upgrade-code index under HKLM\SOFTWARE\Classes\Installer\UpgradeCodes; on /x {ProductCode} it removes both.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Microsoft.Win32;

namespace MsiExecStandIn
{
    /// <summary>
    /// Main logs the command line first, then returns at once any nonzero exit code that has been
    /// configured. Otherwise it reads options and NAME=value properties in one pass and hands the
    /// last /i or /x it saw to Register or Unregister. Both of those name products through the GUID
    /// packing done by Pack.
    /// </summary>
    internal static class Program
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string UpgradeCodesKey = @"SOFTWARE\Classes\Installer\UpgradeCodes";

        private static int Main(string[] args)
        {
            AppendToLog(args);

            int exitCode;
            var configured = Environment.GetEnvironmentVariable("MSIEXEC_STANDIN_EXITCODE");
            if (!string.IsNullOrEmpty(configured)
                && int.TryParse(configured, NumberStyles.Integer, CultureInfo.InvariantCulture, out exitCode)
                && exitCode != 0)
            {
                return exitCode;
            }

            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string operation = null;
            string target = null;
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                var equals = arg.IndexOf('=');
                if (arg.StartsWith("/", StringComparison.Ordinal) || arg.StartsWith("-", StringComparison.Ordinal))
                {
                    var option = arg.Substring(1).ToLowerInvariant();
                    if ((option == "i" || option == "x") && i + 1 < args.Length)
                    {
                        operation = option;
                        // The package named after /i is never opened, so a missing file still
                        // succeeds here, unlike real msiexec, which fails.
                        target = args[++i];
                    }
                    else if (option.StartsWith("l", StringComparison.Ordinal) && i + 1 < args.Length)
                    {
                        i++;
                    }
                }
                else if (equals > 0)
                {
                    properties[arg.Substring(0, equals)] = arg.Substring(equals + 1);
                }
            }

            if (operation == "i")
            {
                Register(properties);
            }
            else if (operation == "x")
            {
                Unregister(target);
            }

            return 0;
        }

        private static void AppendToLog(string[] args)
        {
            var log = Environment.GetEnvironmentVariable("MSIEXEC_STANDIN_LOG");
            if (string.IsNullOrEmpty(log))
            {
                log = Path.Combine(Path.GetTempPath(), "msiexec-standin.log");
            }

            var line = new StringBuilder("msiexec");
            foreach (var arg in args)
            {
                line.Append(' ').Append(arg.IndexOf(' ') >= 0 ? "\"" + arg + "\"" : arg);
            }

            File.AppendAllText(log, line + Environment.NewLine);
        }

        private static void Register(IDictionary<string, string> properties)
        {
            string productCode;
            if (!properties.TryGetValue("MI_PRODUCTCODE", out productCode) || string.IsNullOrEmpty(productCode))
            {
                return;
            }

            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey + "\\" + productCode))
            {
                string value;
                key.SetValue("DisplayName", properties.TryGetValue("MI_PRODUCTNAME", out value) ? value : productCode);
                if (properties.TryGetValue("MI_PRODUCTVERSION", out value))
                {
                    key.SetValue("DisplayVersion", value);
                }

                key.SetValue("UninstallString", "MsiExec.exe /X" + productCode);
                key.SetValue("WindowsInstaller", 1);
            }

            string upgradeCode;
            var packedUpgrade = properties.TryGetValue("MI_UPGRADECODE", out upgradeCode) ? Pack(upgradeCode) : null;
            var packedProduct = Pack(productCode);
            if (packedUpgrade != null && packedProduct != null)
            {
                using (var key = Registry.LocalMachine.CreateSubKey(UpgradeCodesKey + "\\" + packedUpgrade))
                {
                    key.SetValue(packedProduct, string.Empty);
                }
            }
        }

        private static void Unregister(string productCode)
        {
            var packedProduct = Pack(productCode);
            // Real msiexec also accepts a package path after /x; here anything that is not a GUID
            // removes nothing.
            if (packedProduct == null)
            {
                return;
            }

            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + "\\" + productCode, false);
            using (var index = Registry.LocalMachine.OpenSubKey(UpgradeCodesKey, true))
            {
                if (index == null)
                {
                    return;
                }

                foreach (var packedUpgrade in index.GetSubKeyNames())
                {
                    using (var key = index.OpenSubKey(packedUpgrade, true))
                    {
                        if (key != null && key.GetValue(packedProduct) != null)
                        {
                            key.DeleteValue(packedProduct);
                        }
                    }
                }
            }
        }

        // The packed form Windows Installer names products by in the registry: the first three parts of the GUID
        // reversed, the last two byte by byte.
        private static string Pack(string guid)
        {
            Guid parsed;
            if (string.IsNullOrEmpty(guid) || !Guid.TryParse(guid, out parsed))
            {
                return null;
            }

            var hex = parsed.ToString("N").ToUpperInvariant();
            var packed = new StringBuilder(32);
            packed.Append(Reverse(hex.Substring(0, 8))).Append(Reverse(hex.Substring(8, 4))).Append(Reverse(hex.Substring(12, 4)));
            for (var i = 16; i < 32; i += 2)
            {
                packed.Append(hex[i + 1]).Append(hex[i]);
            }

            return packed.ToString();
        }

        private static string Reverse(string text)
        {
            var chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }
}

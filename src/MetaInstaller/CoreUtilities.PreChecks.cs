namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using Microsoft.Practices.Unity;
    using Obrotro.MetaInstaller.Exceptions;

    public static partial class CoreUtilities
    {
        /// <summary>
        /// The checks made on this machine before a VDA is installed, upgraded or removed.
        /// </summary>
        public enum VdaPreCheckTestsCase
        {
            /// <summary>Passes when Windows' media features are installed.</summary>
            MediaFeature,

            /// <summary>Passes when Windows' media features are installed, or this is not a VDA installation, or the user accepted their absence.</summary>
            WinMediaFeatureNotInstalled,

            /// <summary>Passes when the Print Spooler runs and starts automatically.</summary>
            SpoolerService,

            /// <summary>True when Personal vDisk is installed (it must be removed).</summary>
            PVD,

            /// <summary>True when the AppDisk plug-in is installed (it must be removed).</summary>
            AppDisk,

            /// <summary>Passes when Windows Update is not installing updates.</summary>
            WindowsUpdateService,

            /// <summary>Passes unless the C++ runtime is installed for one architecture only and newer than the one on the media.</summary>
            CppRuntime,

            /// <summary>Passes when the Workspace app's updater is not running.</summary>
            CwaAutoUpdateTask,

            /// <summary>Passes unless the End User Experience Monitoring service runs and cannot be stopped.</summary>
            EUEM
        }

        /// <summary>
        /// Windows Installer registers each product under a subkey of this key named after its
        /// product code.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string PersonalVDiskDisplayName = "Obrotro Personal vDisk";
        private const string AppDiskDisplayName = "Obrotro AppDisk";
        private const string SpoolerServiceName = "Spooler";
        private const string EuemServiceName = "ObrotroEUEM";
        private const string CppRuntimeKey = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\";
        /// <summary>
        /// Process name without ".exe", as Process.GetProcessesByName expects.
        /// </summary>
        private const string WorkspaceAppUpdaterProcess = "ObrotroWorkspaceUpdater";

        // The Visual C++ 2015-2022 runtime that the VDA's packages carry.
        private static readonly Version BundledCppRuntimeVersion = new Version(14, 38, 33135);

        /// <summary>
        /// Either one running means Windows Update is installing; the check fails on the first one
        /// found.
        /// </summary>
        private static readonly string[] WindowsUpdateInstallerProcesses = { "wusa", "TiWorker" };

        /// <summary>
        /// Runs one of the VDA's checks (see <see cref="VdaPreCheckTestsCase"/> for what true means for each).
        /// </summary>
        public static bool VdaPreCheckTests(VdaPreCheckTestsCase testCase)
        {
            bool result;
            try
            {
                result = RunPreCheck(testCase);
            }
            catch (Exception ex)
            {
                // A check that cannot run finds nothing to remove, and blocks only where the spooler must be confirmed.
                Log.TraceErr("VDA check {0} could not run: {1}", testCase, ex.Message);
                // Every other check passes when it cannot run, so an error there never holds up
                // the installation.
                result = testCase != VdaPreCheckTestsCase.PVD
                         && testCase != VdaPreCheckTestsCase.AppDisk
                         && testCase != VdaPreCheckTestsCase.SpoolerService;
            }

            Log.TraceMsg("VDA check {0}: {1}", testCase, result);
            return result;
        }

        /// <summary>
        /// Removes Personal vDisk (Windows Installer) before the VDA is installed.
        /// </summary>
        public static void RemovePvdMsi(InstallationContext context)
        {
            RemoveProducts(PersonalVDiskDisplayName, context);
        }

        /// <summary>
        /// Removes the AppDisk plug-in (Windows Installer) before the VDA is installed.
        /// </summary>
        public static void RemoveAppDiskPluginMsi(InstallationContext context)
        {
            RemoveProducts(AppDiskDisplayName, context);
        }

        private static bool RunPreCheck(VdaPreCheckTestsCase testCase)
        {
            switch (testCase)
            {
                case VdaPreCheckTestsCase.MediaFeature:
                    return IsMediaFeatureInstalled();
                case VdaPreCheckTestsCase.WinMediaFeatureNotInstalled:
                    // Short-circuit order: outside a VDA installation, or once the user has
                    // accepted the absence, the system folder is never looked at. UserPrefs may
                    // still be null here.
                    return !IsVdaMetaInstaller
                           || (InstallationEnvironment.UserPrefs != null && InstallationEnvironment.UserPrefs.UserOverridenMediaFeature)
                           || IsMediaFeatureInstalled();
                case VdaPreCheckTestsCase.SpoolerService:
                    // A ServiceManager registered in the container takes the place of the default
                    // one.
                    var services = InstallationEnvironment.Container == null ? new ServiceManager() : InstallationEnvironment.Container.Resolve<ServiceManager>();
                    // Both are needed: a running spooler set to manual or disabled start fails, as
                    // does one set to automatic that is stopped.
                    return services.Status(SpoolerServiceName) == ServiceControllerStatus.Running && services.StartType(SpoolerServiceName) == ServiceStartMode.Automatic;

                case VdaPreCheckTestsCase.PVD:
                    return FindInstalledProducts(PersonalVDiskDisplayName).Any();
                case VdaPreCheckTestsCase.AppDisk:
                    return FindInstalledProducts(AppDiskDisplayName).Any();
                case VdaPreCheckTestsCase.WindowsUpdateService:
                    return !WindowsUpdateInstallerProcesses.Any(IsProcessRunning);
                case VdaPreCheckTestsCase.CppRuntime:
                    return !IsCppRuntimePartialAndNewer();
                case VdaPreCheckTestsCase.CwaAutoUpdateTask:
                    return !IsProcessRunning(WorkspaceAppUpdaterProcess);
                case VdaPreCheckTestsCase.EUEM:
                    // Without this, reading Status on a missing service throws, and the check
                    // would be logged as one that could not run.
                    if (!DoesServiceExist(EuemServiceName))
                    {
                        return true;
                    }

                    using (var euem = new ServiceController(EuemServiceName))
                    {
                        // Only asks whether the service could be stopped; nothing is stopped here.
                        return euem.Status == ServiceControllerStatus.Stopped || euem.CanStop;
                    }

                default:
                    return true;
            }
        }

        private static bool IsMediaFeatureInstalled()
        {
            // Media Foundation is missing on "N" editions and on servers without the Media Foundation feature.
            return !string.IsNullOrEmpty(Environment.SystemDirectory)
                   && File.Exists(Path.Combine(Environment.SystemDirectory, "mfplat.dll"));
        }

        private static bool IsProcessRunning(string processName)
        {
            // Each Process holds a handle, so all are disposed; only the count is used afterwards.
            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                process.Dispose();
            }

            return processes.Length > 0;
        }

        private static bool IsCppRuntimePartialAndNewer()
        {
            var installed = new List<Version>();
            // A 32-bit Windows has only the x86 runtime, so there is nothing to be partial about
            // and this check always passes there.
            var architectures = Environment.Is64BitOperatingSystem ? new[] { "x64", "x86" } : new[] { "x86" };
            foreach (var architecture in architectures)
            {
                var isInstalled = RegistryUtilities.GetRegValue(CppRuntimeKey + architecture, "Installed");
                var versionText = RegistryUtilities.GetRegValue(CppRuntimeKey + architecture, "Version") as string;
                Version version;
                // Counts an architecture only when Installed is 1 and Version parses after its
                // leading "v" is dropped, e.g. "v14.40.33810.00" gives 14.40.33810.0.
                if (isInstalled != null && Convert.ToInt32(isInstalled, CultureInfo.InvariantCulture) == 1
                    && versionText != null && Version.TryParse(versionText.TrimStart('v', 'V'), out version))
                {
                    installed.Add(version);
                }
            }

            // Partial means at least one but not every architecture. Example on 64-bit Windows:
            // x64 at 14.40.33810.0 and no x86 is partial and newer than 14.38.33135, so the check
            // fails. Both installed, or neither, passes whatever the version.
            var partial = installed.Count > 0 && installed.Count < architectures.Length;
            return partial && installed.Max() > BundledCppRuntimeVersion;
        }

        /// <summary>
        /// Finds the product codes of the Windows Installer products whose name starts with <paramref name="displayName"/>.
        /// </summary>
        private static IList<string> FindInstalledProducts(string displayName)
        {
            var productCodes = new List<string>();
            foreach (var uninstall in RegistryUtilities.OpenLocalMachineKeys(UninstallKey))
            {
                // Each key handed out by OpenLocalMachineKeys is disposed here once its subkeys
                // have been read.
                using (uninstall)
                {
                    foreach (var subKeyName in uninstall.GetSubKeyNames())
                    {
                        Guid code;
                        // Only subkeys named by a GUID are Windows Installer product codes. A code
                        // found under more than one opened key is listed once.
                        if (!Guid.TryParse(subKeyName, out code) || productCodes.Contains(subKeyName, StringComparer.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // The subkey can disappear between listing and opening; a null key is then
                        // skipped.
                        using (var product = uninstall.OpenSubKey(subKeyName))
                        {
                            var name = product == null ? null : product.GetValue("DisplayName") as string;
                            // Prefix match, case-insensitive: any product whose name begins with
                            // the given name is included.
                            if (name != null && name.StartsWith(displayName, StringComparison.OrdinalIgnoreCase))
                            {
                                productCodes.Add(subKeyName);
                            }
                        }
                    }
                }
            }

            return productCodes;
        }

        private static void RemoveProducts(string displayName, InstallationContext context)
        {
            foreach (var productCode in FindInstalledProducts(displayName))
            {
                // One log per product code, so that removing several products does not overwrite a
                // log; spaces in the name become underscores.
                var logFile = Path.Combine(Log.DefaultLogPath, "Remove-" + displayName.Replace(' ', '_') + "-" + productCode + ".log");
                var arguments = string.Format(CultureInfo.InvariantCulture, "/x {0} /qn /norestart /l*v \"{1}\"", productCode, logFile);
                Log.TraceMsg("Removing {0} {1}: msiexec {2}", displayName, productCode, arguments);

                int exitCode;
                try
                {
                    using (var process = Process.Start(new ProcessStartInfo("msiexec.exe", arguments) { UseShellExecute = false, CreateNoWindow = true }))
                    {
                        // No timeout: this waits as long as msiexec runs.
                        process.WaitForExit();
                        exitCode = process.ExitCode;
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceErr("Windows Installer could not be started to remove {0}: {1}", displayName, ex.Message);
                    RecordRemovalFailure(context, displayName, productCode, logFile, -1, ex.Message);
                    // A product that could not be removed does not stop the removal of the others;
                    // -1 marks that msiexec never ran.
                    continue;
                }

                // 0: removed; 1605: not installed (any more); 1641/3010: removed, a restart completes it.
                if (exitCode == WindowsInstaller.ErrorSuccess || exitCode == 1605 || exitCode == WindowsInstaller.ErrorSuccessRebootInitiated || exitCode == WindowsInstaller.ErrorSuccessRebootRequired)
                {
                    Log.TraceMsg("{0} removed (exit code {1}).", displayName, exitCode);
                }
                else
                {
                    Log.TraceErr("Removing {0} failed with exit code {1}.", displayName, exitCode);
                    // Recorded, and the loop carries on with the next product code.
                    RecordRemovalFailure(context, displayName, productCode, logFile, exitCode, string.Empty);
                }
            }
        }

        private static void RecordRemovalFailure(InstallationContext context, string displayName, string productCode, string logFile, int exitCode, string details)
        {
            // Without a context a failure is only logged.
            if (context == null)
            {
                return;
            }

            var exception = new ComponentInstallException(
                string.Format(CultureInfo.InvariantCulture, "Removing {0} ({1}) failed with exit code {2}.", displayName, productCode, exitCode),
                productCode,
                string.Empty,
                exitCode,
                details)
            {
                ComponentLog = logFile
            };
            context.RecordInstallAsAborted(exception);
        }
    }
}

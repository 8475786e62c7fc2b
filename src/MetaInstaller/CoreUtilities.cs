namespace Obrotro.MetaInstaller
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using Microsoft.Practices.Unity;
    using Obrotro.Console.CommonControls.DialogHost;
    using Obrotro.Console.CommonControls.Services;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.Vda.Components;

    /// <summary>
    /// The installer's helpers: what this machine is, messages to the user, ending the program, processes,
    /// services, addresses, paths and the VDA's pre-installation checks.
    /// </summary>
    public static partial class CoreUtilities
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        // Oldest Windows 10 build the VDA supports (Windows 10 1607 / LTSB 2016); Windows Server 2016 has the same build.
        private const int MinimumSupportedBuild = 14393;

        // First build of Windows 11: Windows 10 builds are below it.
        private const int FirstWindows11Build = 22000;

        // Windows Installer exit codes used as the program's exit codes.
        private const int ExitSuccess = 0;
        private const int ExitRebootRequired = 3010;
        private const int ExitRebootInitiated = 1641;
        private const int ExitUserCancelled = 1602;
        private const int ExitFailure = 1603;

        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Obrotro.MetaInstaller");
        private static readonly Action<InstallResult> ExitApplicationAction = ExitApplication;

        /// <summary>
        /// Gets a value indicating whether this run installs a VDA (the VDA or Remote PC setup).
        /// </summary>
        public static bool IsVdaMetaInstaller
        {
            get { return IsProduct(ProductName.Vda) || IsProduct(ProductName.RemotePC); }
        }

        /// <summary>
        /// Gets a value indicating whether this run installs the Delivery Controller and its consoles.
        /// </summary>
        public static bool IsDdcMetaInstaller
        {
            get { return IsProduct(ProductName.Server); }
        }

        public static bool IsServerOS
        {
            get { return InstallationEnvironment.IsServerOS; }
        }

        /// <summary>
        /// Gets a value indicating whether this is Windows 10/11 Enterprise multi-session (a client edition that runs
        /// applications for several users like a server).
        /// </summary>
        public static bool IsAppServerClientCapable
        {
            get
            {
                var edition = RegistryUtilities.GetRegValue(CurrentVersionKey, "EditionID") as string;
                return string.Equals(edition, "ServerRdsh", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a Windows 10 release the VDA supports (64-bit, build 1607 or later).
        /// </summary>
        public static bool IsSupportedWin10
        {
            get
            {
                var build = WindowsBuild;
                return !IsServerOS && !InstallationEnvironment.IsX86() && build >= MinimumSupportedBuild && build < FirstWindows11Build;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a client Windows release that the installer supports (64-bit Windows 10 1607 or later).
        /// </summary>
        public static bool SupportedWorkstationOS
        {
            get { return !IsServerOS && !InstallationEnvironment.IsX86() && WindowsBuild >= MinimumSupportedBuild; }
        }

        /// <summary>
        /// Gets a value indicating whether the single-session VDA can be installed here.
        /// </summary>
        public static bool IsVdaOS
        {
            get { return SupportedWorkstationOS && !IsAppServerClientCapable; }
        }

        /// <summary>
        /// Gets a value indicating whether the multi-session VDA can be installed here (Windows Server 2016 or later,
        /// or Windows 10/11 Enterprise multi-session).
        /// </summary>
        public static bool IsVdaServerOS
        {
            get { return (IsServerOS && WindowsBuild >= MinimumSupportedBuild) || IsAppServerClientCapable; }
        }

        /// <summary>
        /// Gets a value indicating whether this is a Server Core installation (no desktop: consoles cannot be started here).
        /// </summary>
        public static bool IsServerCoreAndFeatureSupported
        {
            get
            {
                var installationType = RegistryUtilities.GetRegValue(CurrentVersionKey, "InstallationType") as string;
                return IsServerOS && string.Equals(installationType, "Server Core", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Gets how the program ends with a result: the WPF application shuts down with the result's exit code.
        /// </summary>
        public static Action<InstallResult> ExitAction
        {
            get { return ExitApplicationAction; }
        }

        private static int WindowsBuild
        {
            get
            {
                var build = RegistryUtilities.GetRegValue(CurrentVersionKey, "CurrentBuildNumber") as string;
                int number;
                return int.TryParse(build, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : 0;
            }
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Ends the program through <see cref="ExitAction"/>.
        /// </summary>
        public static void Exit(InstallResult result)
        {
            Log.TraceMsg("Exiting with result {0}.", result);
            ExitAction(result);
        }

        /// <summary>
        /// Restarts Windows to complete the installation; one that the restart interrupts (<see cref="InstallResult.Reboot"/>)
        /// is resumed after it.
        /// </summary>
        public static void Reboot(InstallResult result)
        {
            Log.TraceMsg("Restarting Windows after the installation ended with {0}.", result);
            if (!IsWindows)
            {
                throw new PlatformNotSupportedException("Restarting the machine is only supported on Windows.");
            }

            if (result == InstallResult.Reboot)
            {
                // The installation is not done: the setup runs again after the restart and resumes it.
                InstallationEnvironment.UserPrefs.SaveForRestart(InstallationEnvironment.Manager.ActionGroups);
            }

            var startInfo = new ProcessStartInfo(
                Path.Combine(Environment.SystemDirectory, "shutdown.exe"),
                "/r /t 0 /d p:4:2")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process.Start(startInfo))
            {
            }
        }

        /// <summary>
        /// Gets a value indicating whether a failed VDA upgrade can be rolled back: the VDA's backup and restore
        /// component kept the previous installation.
        /// </summary>
        public static bool CanRollback()
        {
            if (!IsVdaMetaInstaller || !InstallationEnvironment.Upgrading || InstallationEnvironment.Manager == null)
            {
                return false;
            }

            try
            {
                var backup = InstallationEnvironment.Manager.GetComponent(typeof(CtxBackupComponent));
                return backup != null && backup.AVersionIsInstalled;
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the backup component: {0}", ex.Message);
                return false;
            }
        }

        public static bool IsFailedCode(InstallResult result)
        {
            switch (result)
            {
                case InstallResult.Failure:
                case InstallResult.Error:
                case InstallResult.RollBackRequired:
                case InstallResult.Unknown:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the machine's physical memory in MB (0 when it cannot be read).
        /// </summary>
        public static int GetTotalPhysicalMemory()
        {
            try
            {
                return ReadTotalPhysicalMemory();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Log.TraceMsg("The physical memory cannot be read on this system: {0}", ex.Message);
                return 0;
            }
        }

        public static void OpenUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            try
            {
                using (Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }))
                {
                }
            }
            catch (Exception ex)
            {
                Log.TraceErr("Cannot open {0}: {1}", url, ex.Message);
            }
        }

        /// <summary>
        /// Starts a program (or opens a document) without waiting for it. Throws when it cannot be started.
        /// </summary>
        /// <returns>true when a process was started.</returns>
        public static bool RunProcessAsync(string path, string arguments, bool useShellExecute)
        {
            return RunProcessAsync(path, arguments, useShellExecute, ProcessWindowStyle.Normal);
        }

        public static bool RunProcessAsync(string path, string arguments, bool useShellExecute, ProcessWindowStyle windowStyle)
        {
            Log.TraceMsg("Starting '{0}' {1}", path, arguments);
            var startInfo = new ProcessStartInfo(path, arguments ?? string.Empty)
            {
                UseShellExecute = useShellExecute,
                WindowStyle = windowStyle
            };

            using (var process = Process.Start(startInfo))
            {
                return process != null;
            }
        }

        public static void ReportError(string message)
        {
            Log.TraceErr("Error reported to the user: {0}", message);
            ShowMessage((dialog, host) => dialog.ShowError(host, message));
        }

        public static void ReportError(Exception ex)
        {
            Log.TraceException(ex);
            ShowMessage((dialog, host) => dialog.ShowError(host, ex));
        }

        public static void ReportWarning(string message)
        {
            Log.TraceMsg("Warning reported to the user: {0}", message);
            ShowMessage((dialog, host) => dialog.ShowMessage(
                host,
                MessageDialogIcon.Warning,
                message,
                new System.Collections.ObjectModel.Collection<string> { PageStrings.ServerPreUpgradeSiteTests_Ok_ButtonLabel }));
        }

        /// <summary>
        /// Reads a version written as text (e.g. "2.1.0.7") in a file of the media; <see cref="MsiVersion.Min"/> when
        /// the file is missing or unreadable.
        /// </summary>
        public static MsiVersion ReadVersionTxt(string path, string file)
        {
            try
            {
                var fullPath = Path.Combine(path ?? string.Empty, file ?? string.Empty);
                if (!File.Exists(fullPath))
                {
                    Log.TraceMsg("Version file {0} not found.", fullPath);
                    return MsiVersion.Min;
                }

                var text = File.ReadAllText(fullPath).Trim();
                MsiVersion version;
                if (!MsiVersion.TryParse(text, out version))
                {
                    Log.TraceErr("Version file {0} holds no version: '{1}'", fullPath, text);
                    return MsiVersion.Min;
                }

                return version;
            }
            catch (Exception ex)
            {
                Log.TraceErr("Cannot read the version file {0}\\{1}: {2}", path, file, ex.Message);
                return MsiVersion.Min;
            }
        }

        /// <summary>
        /// Encrypts a secret for the current user (Windows data protection), as Base64.
        /// </summary>
        public static string Encrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), Entropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Decrypts what <see cref="Encrypt"/> returned; empty when there is nothing or it cannot be decrypted.
        /// </summary>
        public static string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            try
            {
                var decrypted = ProtectedData.Unprotect(Convert.FromBase64String(value), Entropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(decrypted);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                Log.TraceErr("A stored secret cannot be decrypted: {0}", ex.Message);
                return string.Empty;
            }
        }

        private static bool IsProduct(ProductName productName)
        {
            var manager = InstallationEnvironment.Manager;
            return manager != null && manager.ProductName == productName;
        }

        private static int ExitCodeOf(InstallResult result)
        {
            switch (result)
            {
                case InstallResult.Success:
                    return ExitSuccess;
                case InstallResult.RebootRequired:
                case InstallResult.RebootPendingCorruptedImage:
                    return ExitRebootRequired;
                case InstallResult.Reboot:
                    return ExitRebootInitiated;
                case InstallResult.Cancelled:
                    return ExitUserCancelled;
                default:
                    return ExitFailure;
            }
        }

        private static void ExitApplication(InstallResult result)
        {
            var exitCode = ExitCodeOf(result);
            Log.TraceMsg("Ending the program with exit code {0} ({1}).", exitCode, result);
            try
            {
                ShutdownWpfApplication(exitCode);
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is FileLoadException || ex is TypeLoadException)
            {
                // No WPF on this system: there is no application to end.
                Log.TraceMsg("No WPF application to shut down: {0}", ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShutdownWpfApplication(int exitCode)
        {
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                Log.TraceMsg("No WPF application is running.");
                return;
            }

            if (application.Dispatcher.CheckAccess())
            {
                application.Shutdown(exitCode);
            }
            else
            {
                application.Dispatcher.Invoke(new Action<int>(code => System.Windows.Application.Current.Shutdown(code)), exitCode);
            }
        }

        private static void ShowMessage(Action<IMessageDialog, IDialogHost> show)
        {
            try
            {
                var container = InstallationEnvironment.Container;
                if (container == null)
                {
                    Log.TraceErr("No dialog service to show the message.");
                    return;
                }

                show(container.Resolve<IMessageDialog>(), container.Resolve<IDialogHost>());
            }
            catch (Exception ex)
            {
                Log.TraceErr("The message could not be shown: {0}", ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ReadTotalPhysicalMemory()
        {
            var status = new MemoryStatusEx { dwLength = (uint)Marshal.SizeOf(typeof(MemoryStatusEx)) };
            if (!GlobalMemoryStatusEx(ref status))
            {
                Log.TraceErr("GlobalMemoryStatusEx failed with {0}", Marshal.GetLastWin32Error());
                return 0;
            }

            return (int)(status.ullTotalPhys / (1024 * 1024));
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx buffer);

        [StructLayout(LayoutKind.Sequential)]
        private struct MemoryStatusEx
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }
    }
}

/*
 * Finds the processes that hold the .exe and .dll files installed with the components being
 * upgraded or removed. It splits them into applications the user can close, and services or system
 * processes that may force an extra restart. The first public method collects the files from the
 * install folders of each component's product and its related products, and keeps them in shared
 * state behind a lock. The second reuses that list, so it finds nothing until the first has run.
 * Both hand the files to a Restart Manager session and describe each reported process by its
 * window title, process name and owner.
 */
namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Finds the processes that hold files of the components being upgraded or removed, with the Windows Restart Manager.
    /// The files are those (*.exe, *.dll) in the folders where Windows Installer installed the components' products.
    /// </summary>
    public static class LockedResourceHelper
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// The Windows error code RmGetList returns when the caller's array is too small for the
        /// process list.
        /// </summary>
        private const int ErrorMoreData = 234;
        /// <summary>
        /// Caps how many files are registered with Restart Manager; files beyond it are not
        /// checked.
        /// </summary>
        private const int MaxFiles = 20000;

        /// <summary>
        /// Guards _lastFiles, which the two public methods write and read from possibly different
        /// threads.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Starts empty, so a reboot check made before any failure check returns an empty list.
        /// </summary>
        private static string[] _lastFiles = new string[0];

        /// <summary>
        /// Gets the applications that must be closed before the components can be installed or removed.
        /// </summary>
        public static IList<LockingProcessInfo> DetectProcessesThatMayCauseInstallationFailure(List<IInstallableComponent> components)
        {
            var files = GetComponentFiles(components ?? new List<IInstallableComponent>());
            lock (SyncRoot)
            {
                // Remembered so that DetectProcessesThatMayCauseAdditionalReboot checks exactly
                // the same files.
                _lastFiles = files;
            }

            return GetLockingProcesses(files, userApplications: true);
        }

        /// <summary>
        /// Gets the services and system processes holding the same files: they are not closed by the user and may
        /// make Windows restart once more.
        /// </summary>
        public static IList<LockingProcessInfo> DetectProcessesThatMayCauseAdditionalReboot()
        {
            string[] files;
            lock (SyncRoot)
            {
                files = _lastFiles;
            }

            return GetLockingProcesses(files, userApplications: false);
        }

        private static string[] GetComponentFiles(IEnumerable<IInstallableComponent> components)
        {
            var folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Only InstallableComponent instances are searched; other IInstallableComponent
            // implementations contribute no folders.
            foreach (var component in components.OfType<InstallableComponent>())
            {
                try
                {
                    var productCodes = new List<string>();
                    if (!string.IsNullOrEmpty(component.ProductCode))
                    {
                        productCodes.Add(component.ProductCode);
                    }

                    string relatedProduct;
                    // Walks the products sharing the component's upgrade code by index until
                    // Windows Installer returns null, so earlier installed versions are covered
                    // too.
                    for (uint index = 0;
                         !string.IsNullOrEmpty(component.UpgradeCode) && (relatedProduct = Msi.EnumRelatedProducts(component.UpgradeCode, index)) != null;
                         index++)
                    {
                        productCodes.Add(relatedProduct);
                    }

                    foreach (var productCode in productCodes)
                    {
                        // The install folder comes from the product's entry under the Uninstall
                        // key; products without an existing folder add nothing.
                        var location = RegistryUtilities.GetRegValue(UninstallKey + productCode, "InstallLocation") as string;
                        if (!string.IsNullOrEmpty(location) && Directory.Exists(location))
                        {
                            // The case-insensitive set keeps a folder shared by several products
                            // from being listed twice.
                            folders.Add(location);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceMsg("Cannot find where {0} is installed: {1}", component.Name, ex.Message);
                }
            }

            var files = new List<string>();
            foreach (var folder in folders)
            {
                try
                {
                    // Searches every subfolder and keeps only names ending in .exe or .dll, in any
                    // letter case.
                    files.AddRange(Directory.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories)
                        .Where(f => f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)));
                }
                catch (Exception ex)
                {
                    Log.TraceMsg("Cannot list the files in {0}: {1}", folder, ex.Message);
                }
            }

            // Files are gathered in full and then cut to the first MaxFiles, in folder and
            // enumeration order.
            return files.Take(MaxFiles).ToArray();
        }

        private static IList<LockingProcessInfo> GetLockingProcesses(string[] files, bool userApplications)
        {
            var result = new List<LockingProcessInfo>();
            // With no files there is nothing to register, so no Restart Manager session is opened.
            if (files.Length == 0)
            {
                return result;
            }

            RM_PROCESS_INFO[] infos;
            try
            {
                // A DllNotFoundException is raised when rstrtmgr.dll cannot be loaded, which is
                // caught below.
                infos = QueryRestartManager(files);
            }
            catch (DllNotFoundException ex)
            {
                // No Restart Manager on this system: nothing can be detected.
                Log.TraceMsg("Restart Manager is not available: {0}", ex.Message);
                return result;
            }

            var currentProcessId = Process.GetCurrentProcess().Id;
            foreach (var info in infos)
            {
                // Services, Explorer and critical system processes count as non-user; every other
                // application type counts as a user application.
                var isUserApplication = info.ApplicationType != RM_APP_TYPE.RmService
                                        && info.ApplicationType != RM_APP_TYPE.RmExplorer
                                        && info.ApplicationType != RM_APP_TYPE.RmCritical;
                var processId = info.Process.dwProcessId;
                // Skips processes of the other kind, this installer's own process, and any process
                // already added, so each process ID appears once.
                if (isUserApplication != userApplications || processId == currentProcessId || result.Any(r => r.ProcessId == processId))
                {
                    continue;
                }

                result.Add(Describe(processId, info.strAppName));
            }

            return result;
        }

        private static LockingProcessInfo Describe(int processId, string appName)
        {
            // The name Restart Manager reports is the fallback title; a non-empty main window
            // title replaces it.
            string windowTitle = appName;
            string processName = string.Empty;
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    processName = process.ProcessName;
                    if (!string.IsNullOrEmpty(process.MainWindowTitle))
                    {
                        windowTitle = process.MainWindowTitle;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Process {0} is gone: {1}", processId, ex.Message);
            }

            // If the process has exited, the name stays empty and the owner lookup returns an
            // empty string.
            return new LockingProcessInfo(processId, windowTitle, processName, GetProcessOwner(processId));
        }

        private static string GetProcessOwner(int processId)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId = " + processId))
                {
                    foreach (ManagementObject process in searcher.Get())
                    {
                        using (process)
                        {
                            var owner = new object[2];
                            // Win32_Process.GetOwner returns 0 on success and fills the array with
                            // the user name, then the domain.
                            if (Convert.ToInt32(process.InvokeMethod("GetOwner", owner), System.Globalization.CultureInfo.InvariantCulture) == 0)
                            {
                                return string.IsNullOrEmpty(owner[1] as string) ? owner[0] as string : owner[1] + "\\" + owner[0];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the owner of process {0}: {1}", processId, ex.Message);
            }

            return string.Empty;
        }

        private static RM_PROCESS_INFO[] QueryRestartManager(string[] files)
        {
            uint session;
            var key = new StringBuilder(64);
            // Session flags must be 0; Restart Manager writes the session key into the buffer.
            var error = NativeMethods.RmStartSession(out session, 0, key);
            if (error != 0)
            {
                Log.TraceErr("RmStartSession failed with {0}", error);
                return new RM_PROCESS_INFO[0];
            }

            try
            {
                // Only files are registered; no processes or services are passed, so the arrays
                // are null with counts of 0.
                error = NativeMethods.RmRegisterResources(session, (uint)files.Length, files, 0, null, 0, null);
                if (error != 0)
                {
                    Log.TraceErr("RmRegisterResources failed with {0}", error);
                    return new RM_PROCESS_INFO[0];
                }

                uint needed;
                uint count = 0;
                uint rebootReasons = 0;
                RM_PROCESS_INFO[] infos = null;
                // The first call passes no array and a count of 0 to learn how many entries are
                // needed; any process found yields ERROR_MORE_DATA.
                error = NativeMethods.RmGetList(session, out needed, ref count, null, ref rebootReasons);
                // Loops because the process list can grow between the sizing call and the filling
                // call, making the new array too small again.
                while (error == ErrorMoreData)
                {
                    infos = new RM_PROCESS_INFO[needed];
                    count = needed;
                    error = NativeMethods.RmGetList(session, out needed, ref count, infos, ref rebootReasons);
                }

                if (error != 0)
                {
                    Log.TraceErr("RmGetList failed with {0}", error);
                    return new RM_PROCESS_INFO[0];
                }

                // RmGetList sets count to the entries it filled, which may be fewer than the array
                // length; a null array here means no process holds the files.
                return infos == null ? new RM_PROCESS_INFO[0] : infos.Take((int)count).ToArray();
            }
            finally
            {
                // Ends the session on every path once it has started, including the early error
                // returns.
                NativeMethods.RmEndSession(session);
            }
        }

        /// <summary>
        /// Values of the Windows RM_APP_TYPE enumeration; only the three used to classify non-user
        /// processes are named.
        /// </summary>
        private enum RM_APP_TYPE
        {
            RmService = 3,
            RmExplorer = 4,
            RmCritical = 1000
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// Must match the native RM_PROCESS_INFO layout field for field, as RmGetList writes into
        /// an array of these.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;

            /// <summary>
            /// Fixed-length inline character buffers of 256 and 64 characters, as in the native
            /// structure.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strAppName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string strServiceShortName;

            public RM_APP_TYPE ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;

            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        private static class NativeMethods
        {
            [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
            public static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, StringBuilder strSessionKey);

            [DllImport("rstrtmgr.dll")]
            public static extern int RmEndSession(uint pSessionHandle);

            [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
            public static extern int RmRegisterResources(
                uint pSessionHandle,
                uint nFiles,
                string[] rgsFilenames,
                uint nApplications,
                [In] RM_UNIQUE_PROCESS[] rgApplications,
                uint nServices,
                string[] rgsServiceNames);

            [DllImport("rstrtmgr.dll")]
            public static extern int RmGetList(
                uint dwSessionHandle,
                out uint pnProcInfoNeeded,
                ref uint pnProcInfo,
                [In, Out] RM_PROCESS_INFO[] rgAffectedApps,
                ref uint lpdwRebootReasons);
        }
    }
}

namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Runtime.CompilerServices;

    using Microsoft.Practices.Unity;
    using Microsoft.Win32;

    /// <summary>
    /// The running installation: the product's manager, the user's preferences, the dialog container, the mode,
    /// what is installed already, and the machine (Windows release, role, media folder).
    /// The start sets it up once with <see cref="Initialize"/>.
    /// </summary>
    public static class InstallationEnvironment
    {
        private const string ProductOptionsKey = @"SYSTEM\CurrentControlSet\Control\ProductOptions";
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        private static readonly object SyncRoot = new object();
        private static Lazy<string> ProductType = new Lazy<string>(ReadProductType);
        private static Lazy<OS> Os = new Lazy<OS>(DetectOs);

        private static LicenseServerInformation _licenseServerData;

        static InstallationEnvironment()
        {
            InstallationMode = InstallMode.Install;
            UnderlyingInstallMode = InstallMode.Install;
            DeploymentCode = InstallResult.Unknown;
        }

        public static InstallerUserPrefs UserPrefs { get; private set; }

        public static InstallationManager Manager { get; private set; }

        /// <summary>
        /// Gets the container the pages resolve the dialog services from.
        /// </summary>
        public static IUnityContainer Container { get; private set; }

        /// <summary>
        /// Gets or sets what the user asked the installer to do (the launcher and the maintenance dialog set it).
        /// </summary>
        public static InstallMode InstallationMode { get; set; }

        /// <summary>
        /// Gets the mode the machine's state implies: Install when this version is not installed (a fresh install or
        /// an upgrade of an older version), Modify when it is.
        /// </summary>
        public static InstallMode UnderlyingInstallMode { get; private set; }

        /// <summary>
        /// Gets a value indicating whether an older version of the product was installed when the setup started.
        /// </summary>
        public static bool Upgrading { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this version of the product was installed when the setup started.
        /// </summary>
        public static bool ThisVersionInstalled { get; private set; }

        /// <summary>
        /// Gets the release of the product that was installed when the setup started (None when none was).
        /// </summary>
        public static ProductVersion BaseProductVersion { get; private set; }

        /// <summary>
        /// Gets or sets the result of the install run, for the start's exit code.
        /// </summary>
        public static InstallResult DeploymentCode { get; set; }

        /// <summary>
        /// Gets the product's groups that can be installed on this machine or are installed on it.
        /// </summary>
        public static ICollection<IInstallableComponentGroup> AvailableInstallationGroups
        {
            get
            {
                if (Manager == null)
                {
                    return new List<IInstallableComponentGroup>().AsReadOnly();
                }

                return Manager.ComponentGroups
                    .Where(group => group.CanInstallOnThisMachine() || group.InstallationStatus() != InstallState.NotInstalled)
                    .ToList()
                    .AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the Windows release of this machine (Unknown when it is not Windows).
        /// </summary>
        public static OS OSVersion
        {
            get { return Os.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether this Windows is a server release (a domain controller included).
        /// </summary>
        public static bool IsServerOS
        {
            get { return ProductType.Value == "ServerNT" || ProductType.Value == "LanmanNT"; }
        }

        /// <summary>
        /// Gets a value indicating whether this machine is a domain controller.
        /// </summary>
        public static bool IsDomainController
        {
            get { return ProductType.Value == "LanmanNT"; }
        }

        /// <summary>
        /// Gets the root of the installation media: the folder the setup program runs from.
        /// </summary>
        public static string CDRoot
        {
            get { return Path.GetDirectoryName(typeof(InstallationEnvironment).Assembly.Location) ?? Environment.CurrentDirectory; }
        }

        /// <summary>
        /// Gets the media's documentation folder (licence agreement, ...).
        /// </summary>
        public static string DocumentationRoot
        {
            get { return Path.Combine(CDRoot, "Documentation"); }
        }

        /// <summary>
        /// Gets what the site's license server and license files allow (read on first use).
        /// </summary>
        public static LicenseServerInformation LicenseServerData
        {
            get
            {
                lock (SyncRoot)
                {
                    return _licenseServerData ?? (_licenseServerData = LicenseServerInformation.Read());
                }
            }
        }

        /// <summary>
        /// Sets the environment up for the product of <paramref name="manager"/>, and takes what is installed of it.
        /// </summary>
        public static void Initialize(IUnityContainer container, InstallationManager manager, InstallerUserPrefs prefs)
        {
            lock (SyncRoot)
            {
                Container = container;
                Manager = manager;
                UserPrefs = prefs;
                _licenseServerData = null;
                ProductType = new Lazy<string>(ReadProductType);
                Os = new Lazy<OS>(DetectOs);

                var registration = manager.GetComponent<MetaInstallerComponent>();
                var state = registration.InstallationStatus(true);
                ThisVersionInstalled = state == InstallState.Installed;
                Upgrading = state == InstallState.Upgradeable;
                BaseProductVersion = registration.InstalledProductVersion;
                UnderlyingInstallMode = ThisVersionInstalled ? InstallMode.Modify : InstallMode.Install;
                InstallationMode = InstallMode.Install;
                DeploymentCode = InstallResult.Unknown;
            }

            Log.TraceMsg(
                "{0}: {1} installed ({2}), Windows {3}, server {4}, domain controller {5}, media {6}",
                manager.ProductName,
                BaseProductVersion,
                UnderlyingInstallMode,
                OSVersion,
                IsServerOS,
                IsDomainController,
                CDRoot);
        }

        /// <summary>
        /// Determines whether this Windows is 32-bit.
        /// </summary>
        public static bool IsX86()
        {
            return !Environment.Is64BitOperatingSystem;
        }

        private static string ReadProductType()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(ProductOptionsKey))
                {
                    var value = key == null ? null : key.GetValue("ProductType") as string;
                    if (value != null)
                    {
                        return value;
                    }
                }

                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    var fromWmi = ReadProductTypeFromWmi();
                    if (fromWmi != null)
                    {
                        return fromWmi;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the Windows product type: {0}", ex.Message);
            }

            return "WinNT";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadProductTypeFromWmi()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT ProductType FROM Win32_OperatingSystem"))
            {
                foreach (var os in searcher.Get())
                {
                    switch (Convert.ToInt32(os["ProductType"], CultureInfo.InvariantCulture))
                    {
                        case 2:
                            return "LanmanNT";
                        case 3:
                            return "ServerNT";
                        default:
                            return "WinNT";
                    }
                }
            }

            return null;
        }

        private static OS DetectOs()
        {
            // Windows tells its real version in the registry; without it, only Windows itself is known by its version.
            var version = Environment.OSVersion.Platform == PlatformID.Win32NT ? Environment.OSVersion.Version : new Version(0, 0);
            try
            {
                // .NET Framework reports Windows 8 for every later release unless the program says otherwise:
                // Windows 10 and later tell their real version here.
                using (var key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey))
                {
                    var major = key == null ? null : key.GetValue("CurrentMajorVersionNumber") as int?;
                    var minor = key == null ? null : key.GetValue("CurrentMinorVersionNumber") as int?;
                    int build;
                    if (major.HasValue && minor.HasValue && int.TryParse(key.GetValue("CurrentBuildNumber") as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out build))
                    {
                        version = new Version(major.Value, minor.Value, build);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the Windows version from the registry: {0}", ex.Message);
            }

            var server = IsServerOS;
            switch (version.Major * 10 + version.Minor)
            {
                case 50:
                    return OS.win2K;
                case 51:
                    return OS.winXp;
                case 52:
                    return server ? OS.win2K3 : OS.winXp;
                case 60:
                    return server ? OS.win2K8 : OS.winVista;
                case 61:
                    return server ? OS.win2K8R2 : OS.win7;
                case 62:
                    return server ? OS.win2K12 : OS.win8;
                case 63:
                    return server ? OS.win2K12R2 : OS.win81;
                case 100:
                    if (!server)
                    {
                        return version.Build >= 22000 ? OS.win11 : OS.win10;
                    }

                    if (version.Build >= 26100)
                    {
                        return OS.win2K25;
                    }

                    if (version.Build >= 20348)
                    {
                        return OS.win2K22;
                    }

                    if (version.Build >= 17763)
                    {
                        return OS.win2K19;
                    }

                    return CultureInfo.InstalledUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase) ? OS.ChineseWinSvr16 : OS.win2K16;
                default:
                    return OS.Unknown;
            }
        }
    }
}

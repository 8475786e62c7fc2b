namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// The Windows releases the products support, as the launcher and the pages apply them.
    /// </summary>
    internal static class OsRules
    {
        /// <summary>
        /// Gets a value indicating whether this is a 64-bit Windows Server 2016 or later.
        /// </summary>
        internal static bool IsServer2016OrLater
        {
            get { return IsServerAtLeast(OS.win2K16); }
        }

        /// <summary>
        /// Gets a value indicating whether this is a 64-bit Windows Server 2012 or later.
        /// </summary>
        internal static bool IsServer2012OrLater
        {
            get { return IsServerAtLeast(OS.win2K12); }
        }

        /// <summary>
        /// Gets a value indicating whether this is a 64-bit Windows Server 2008 R2 or later.
        /// </summary>
        internal static bool IsServer2008R2OrLater
        {
            get { return IsServerAtLeast(OS.win2K8R2); }
        }

        /// <summary>
        /// Gets a value indicating whether this is 64-bit Windows 10 or later (not a server).
        /// </summary>
        internal static bool IsWorkstationWin10OrLater
        {
            get
            {
                var os = InstallationEnvironment.OSVersion;
                return !InstallationEnvironment.IsServerOS && !InstallationEnvironment.IsX86() && (os == OS.win10 || os == OS.win11);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a VDA can be installed: Windows 10 or later, or Windows Server 2016 or later.
        /// </summary>
        internal static bool IsSupportedOs
        {
            get { return IsWorkstationWin10OrLater || IsServer2016OrLater; }
        }

        private static bool IsServerAtLeast(OS minimum)
        {
            var os = InstallationEnvironment.OSVersion;
            return InstallationEnvironment.IsServerOS && !InstallationEnvironment.IsX86() && os != OS.Unknown && os >= minimum;
        }
    }
}

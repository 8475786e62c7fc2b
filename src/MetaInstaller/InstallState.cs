namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// What Windows Installer has registered on this machine for a component or a component group.
    /// </summary>
    public enum InstallState
    {
        /// <summary>No version is registered.</summary>
        NotInstalled,

        /// <summary>This version (or a newer one) is registered.</summary>
        Installed,

        /// <summary>An older version is registered.</summary>
        Upgradeable,

        /// <summary>Some of the group's components are registered at this version, others are missing.</summary>
        Incomplete,

        /// <summary>A registration exists but carries no readable version.</summary>
        Corrupt,

        /// <summary>Installed, and its settings can be changed by running the wizard again.</summary>
        Reconfigurable
    }
}

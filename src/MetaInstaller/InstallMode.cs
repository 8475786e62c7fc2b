namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// What the installer has been asked to do. The pages of the different wizards name the same operation in
    /// different ways; <see cref="InstallationManager.DoAction"/> treats the removal modes (Remove, RemoveAll,
    /// RemoveSilent, Uninstall, Rollback) as removal, Reconfigure as reconfiguration, Repair as repair and every
    /// other mode as installation (which upgrades what an older version installed).
    /// </summary>
    public enum InstallMode
    {
        Install,
        New,
        Fresh,
        Full,
        Normal,
        Complete,
        Assisted,
        Interactive,
        Add,
        Update,
        Upgrade,
        Modify,
        Reconfigure,
        Repair,
        Remove,
        RemoveAll,
        RemoveSilent,
        Uninstall,
        Rollback,
        RemoteOnly,
        Server,
        MigrateTo,
        InstallAndActivate
    }
}

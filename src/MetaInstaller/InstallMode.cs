namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// What the installer has been asked to do. The pages of the different wizards name the same operation in
    /// different ways: names that mean the same operation share one value (a fresh install is Install, New, Fresh,
    /// Full, Normal, Interactive, Complete, Add and InstallAndActivate; an upgrade is Upgrade, Update and MigrateTo;
    /// a maintenance change is Modify and Reconfigure; a removal is Remove, RemoveAll and Uninstall). Names that a
    /// switch of the pages tells apart keep values of their own.
    /// </summary>
    public enum InstallMode
    {
        Install,
        New = Install,
        Fresh = Install,
        Full = Install,
        Normal = Install,
        Interactive = Install,
        Complete = Install,
        Add = Install,
        InstallAndActivate = Install,
        Upgrade,
        Update = Upgrade,
        MigrateTo = Upgrade,
        Modify,
        Reconfigure = Modify,
        Repair,
        Remove,
        RemoveAll = Remove,
        Uninstall = Remove,
        RemoveSilent,
        Rollback,
        Assisted,
        RemoteOnly,
        Server
    }
}

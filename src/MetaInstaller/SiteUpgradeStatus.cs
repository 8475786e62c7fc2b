namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// State of the site as seen by this Delivery Controller before its upgrade.
    /// </summary>
    public enum SiteUpgradeStatus
    {
        /// <summary>The site has not been upgraded yet: its tests should run before the upgrade.</summary>
        NotUpgraded,

        /// <summary>Another controller has already started upgrading the site's database.</summary>
        AlreadyUpgraded,

        /// <summary>The user may not read the site's state.</summary>
        PermissionDenied,

        /// <summary>The controller's services do not answer.</summary>
        ServiceNotRunning,

        /// <summary>The controller's service instances are not registered as the site expects.</summary>
        ServiceInstanceIssue
    }
}

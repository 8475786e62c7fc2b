namespace Obrotro.MetaInstaller.SPA.ComponentGroups
{
    using Obrotro.MetaInstaller.Prerequisites;

    /// <summary>
    /// Secure Private Access, with SQL Server Express when the user asks for a local database.
    /// </summary>
    public class SPABrokerComponentGroup : InstallableComponentGroup
    {
        public SPABrokerComponentGroup(InstallationManager manager)
            : base(
                manager,
                "Secure Private Access",
                "SPA",
                new[]
                {
                    new InstallableComponent(
                        manager,
                        "Obrotro Secure Private Access",
                        @"x64\Secure Private Access\SecurePrivateAccess_x64.msi",
                        "{228CAA17-9BE8-4B6C-AC47-6C6446587481}",
                        "{3568A980-F985-469F-A876-2761DD3CA29D}",
                        addProperties: (prefs, properties) => properties["CONFIGURE_FIREWALL"] = prefs.ConfigureSPAPorts ? "1" : "0")
                },
                new InstallableComponent[] { manager.GetComponent<SqlExpressComponent>() },
                new[] { "443" },
                4096)
        {
        }

        /// <summary>
        /// Determines whether Secure Private Access can be installed: Windows Server 2008 R2 or later, not a domain controller.
        /// </summary>
        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2008R2OrLater && !InstallationEnvironment.IsDomainController;
        }
    }
}

namespace Obrotro.MetaInstaller.Server.ComponentGroups
{
    using Obrotro.MetaInstaller.Components;
    using Obrotro.MetaInstaller.Prerequisites;
    using Obrotro.MetaInstaller.Server.Components;
    using Obrotro.MetaInstaller.UI.Resources;

    /// <summary>
    /// The Delivery Controller: the broker services and the Monitoring service, with SQL Server Express when the
    /// user asks for a local database.
    /// </summary>
    public class BrokerServicesComponentGroup : InstallableComponentGroup
    {
        public BrokerServicesComponentGroup(InstallationManager manager)
            : base(
                manager,
                PageStrings.InstallationOptions_Button_Server_Title,
                "CONTROLLER",
                new[]
                {
                    new InstallableComponent(manager, "Obrotro Delivery Controller", @"x64\Delivery Controller\Broker_x64.msi", "{ED48492F-59D5-456A-B39B-1A64A3A6F414}", "{DED55D83-A285-4FC8-A54D-61D8AE1137CC}"),
                    manager.GetComponent<MonitoringServiceComponent>()
                },
                new InstallableComponent[] { manager.GetComponent<SqlExpressComponent>(), manager.GetComponent<TelemetryServiceComponent>() },
                new[] { "80", "443" },
                5120)
        {
        }

        /// <summary>
        /// Determines whether the Controller can be installed: Windows Server 2016 or later, not a domain controller.
        /// </summary>
        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2016OrLater && !InstallationEnvironment.IsDomainController;
        }
    }
}

/*
 * Defines the Connector group as a single MSI whose Windows Installer properties come from the
 * user's preferences. The group can be installed only where OsRules reports Windows Server 2016 or
 * later.
 */
namespace Obrotro.MetaInstaller.ConnectorComponents.ComponentGroups
{
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// The Connector, which links the Delivery Controllers the user names with the cloud.
    /// </summary>
    public class ConnectorComponentGroup : InstallableComponentGroup
    {
        /// <summary>
        /// The values after the component list (an empty set, the list holding "443", and 2048) are
        /// passed to the base group unchanged.
        /// </summary>
        public ConnectorComponentGroup(InstallationManager manager)
            : base(
                manager,
                "Connector",
                "CONNECTOR",
                new[]
                {
                    new InstallableComponent(
                        manager,
                        "Obrotro Connector",
                        @"x64\Connector\Connector_x64.msi",
                        "{10EE2203-219A-4E43-B767-12EA451972EC}",
                        "{BE42290A-20F0-40E6-A6D3-90304491B1B3}",
                        addProperties: (prefs, properties) =>
                        {
                            properties["CONTROLLERS"] = prefs.ControllerNames;
                            // When no port was chosen, 443 is used, the same value as in the list
                            // below; a chosen 8443 is passed as "8443", formatted with the
                            // invariant culture.
                            properties["CONTROLLER_PORT"] = (prefs.ConnectorPort ?? 443).ToString(CultureInfo.InvariantCulture);
                        })
                },
                Enumerable.Empty<InstallableComponent>(),
                new[] { "443" },
                2048)
        {
        }

        public override bool CanInstallOnThisMachine()
        {
            // Decided only by the OS rule; nothing else about the machine is checked here.
            return OsRules.IsServer2016OrLater;
        }
    }
}

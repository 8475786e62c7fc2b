/*
 * Installs the Workspace Environment Management agent. It maps the user's infrastructure choice,
 * ports and firewall flag to MSI properties.
 */
namespace Obrotro.MetaInstaller.Vda.Components
{
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The Workspace Environment Management agent, configured for the infrastructure the user chose.
    /// </summary>
    public class WemAgentComponent : OptionalComponent
    {
        public WemAgentComponent(InstallationManager manager)
            : base(manager, "Obrotro Workspace Environment Management Agent", @"Workspace Environment Management\Obrotro Workspace Environment Management Agent.msi", "{238CECB5-A54C-4325-A57B-79124C01362F}", "{DBB80B03-2690-42D5-8AA3-24E32A4A314B}")
        {
        }

        protected override void AddInstallProperties(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            // Any value other than OnPremises gives "Cloud", so Unknown (-1) is also sent as
            // Cloud.
            properties["INFRASTRUCTURE_TYPE"] = prefs.WemInfrastructure == WemInfrastructureType.OnPremises ? "OnPrem" : "Cloud";
            // Exactly one of CLOUD_CONNECTORS and INFRASTRUCTURE_SERVER receives a value. The
            // other key is still set, to null: on premises the connectors are dropped, otherwise
            // the server names are.
            properties["CLOUD_CONNECTORS"] = prefs.WemInfrastructure == WemInfrastructureType.OnPremises ? null : prefs.WemCloudConnectors;
            properties["INFRASTRUCTURE_SERVER"] = prefs.WemInfrastructure == WemInfrastructureType.OnPremises ? prefs.WemServerNames : null;
            // Formatted with the invariant culture, so the digits do not depend on the user's
            // locale; for example, 8286 becomes "8286".
            properties["AGENT_PORT"] = prefs.WemAgentPort.ToString(CultureInfo.InvariantCulture);
            properties["CACHED_DATA_SYNC_PORT"] = prefs.WemCachedDataSyncPort.ToString(CultureInfo.InvariantCulture);
            // "1" when the user chose to add firewall rules, otherwise "0".
            properties["CONFIGURE_FIREWALL"] = prefs.WemAddFirewallRules ? "1" : "0";
        }
    }
}

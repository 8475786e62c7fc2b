namespace Obrotro.MetaInstaller.Vda.Components
{
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The Broker Agent, which registers the VDA with the Delivery Controllers.
    /// </summary>
    public class BrokerAgentComponent : InstallableComponent
    {
        public BrokerAgentComponent(InstallationManager manager)
            : base(manager, "Obrotro Broker Agent", @"x64\Virtual Desktop Components\BrokerAgent_x64.msi", "{13E73613-073C-4C47-BA94-0E5E4C677FEF}", "{D3319E61-473F-4FF2-9904-8A8A0C3BBC45}")
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether Machine Creation Services tells the VDA its controllers.
        /// </summary>
        public static bool McsProvidedSelected { get; set; }

        protected override void AddInstallProperties(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            properties["CONTROLLERS"] = prefs.ControllerNames;
            properties["PORTNUMBER"] = prefs.WcfPort.HasValue ? prefs.WcfPort.Value.ToString(CultureInfo.InvariantCulture) : null;
            properties["FARMGUID"] = prefs.FarmGuid;
            properties["MCS_PROVIDED_CONTROLLERS"] = McsProvidedSelected ? "1" : "0";
        }
    }
}

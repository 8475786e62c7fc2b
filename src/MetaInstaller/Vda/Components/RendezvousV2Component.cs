namespace Obrotro.MetaInstaller.Vda.Components
{
    using System.Collections.Generic;

    /// <summary>
    /// Rendezvous V2: the VDA connects out to the cloud gateway, through the proxy the user gave.
    /// </summary>
    public class RendezvousV2Component : OptionalComponent
    {
        public RendezvousV2Component(InstallationManager manager)
            : base(manager, "Obrotro Rendezvous V2", @"x64\Virtual Desktop Components\RendezvousV2_x64.msi", "{293347B2-A6F6-4C9E-8D3F-85348348AED9}", "{499CC368-05DE-416D-A241-B4584BDDF243}")
        {
        }

        protected override void AddInstallProperties(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            properties["RENDEZVOUS_PROXY"] = prefs.RendezvousProxyConfig;
        }
    }
}

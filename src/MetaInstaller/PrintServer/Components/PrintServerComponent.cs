/*
 * Describes the print server package, limited to 64-bit Windows Server 2008 R2 or later, and adds
 * one installer property when the install properties are built.
 */
namespace Obrotro.MetaInstaller.PrintServer.Components
{
    using System.Collections.Generic;

    /// <summary>
    /// The Universal Print Server.
    /// </summary>
    public class PrintServerComponent : InstallableComponent
    {
        public PrintServerComponent(InstallationManager manager)
            : base(manager, "Obrotro Universal Print Server", @"Universal Print Server\UpsServer_x64.msi", "{F3A5448B-198C-4001-862D-5C0C47D64441}", "{F0C5EA96-7E9D-43EE-9558-9BCC4EBF7951}")
        {
        }

        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2008R2OrLater;
        }

        protected override void AddInstallProperties(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            // Both switches must be on for "1": if ChangeFirewall is true but
            // ConfigureUpsServerPrinterPorts is false, the property is "0".
            properties["CONFIGURE_FIREWALL"] = prefs.ChangeFirewall && prefs.ConfigureUpsServerPrinterPorts ? "1" : "0";
        }
    }
}

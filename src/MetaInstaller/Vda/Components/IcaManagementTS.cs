/*
 * The multi-session ICA package, offered only on server releases.
 */
namespace Obrotro.MetaInstaller.Vda.Components
{
    /// <summary>
    /// The multi-session VDA (ICA stack for Windows servers).
    /// </summary>
    public class IcaManagementTS : IcaManagement
    {
        public IcaManagementTS(InstallationManager manager)
            : base(manager, "Obrotro Virtual Delivery Agent (multi-session)", @"x64\Virtual Desktop Components\IcaTS_x64.msi", "{988BA47B-F9A6-4182-8AD4-F5776F896880}", "{30624228-14B6-441E-B666-9519457266C4}")
        {
        }

        /// <summary>
        /// The installer offers this package only when OsRules reports Windows Server 2016 or
        /// later; on workstations and older servers it returns false.
        /// </summary>
        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2016OrLater;
        }
    }
}

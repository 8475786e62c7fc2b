/*
 * Groups the Session Recording player: one package built with no condition or property callback,
 * no optional components and no ports. It can be installed on 64-bit Windows Server 2008 R2 or
 * later, or on 64-bit Windows 10 or 11 workstations.
 */
namespace Obrotro.MetaInstaller.SRComponents.ComponentGroups
{
    using System.Linq;

    /// <summary>
    /// The Session Recording player.
    /// </summary>
    public class SRPlayerComponentGroup : InstallableComponentGroup
    {
        public SRPlayerComponentGroup(InstallationManager manager)
            : base(
                manager,
                "Session Recording Player",
                "SRPLAYER",
                new[] { new InstallableComponent(manager, "Obrotro Session Recording Player", @"x64\Session Recording\SsRecPlayer64.msi", "{71A223C1-A98C-46E7-8C54-F165E1509FCE}", "{0AB8D89E-8DAD-44AB-A228-E06CA5324CEA}") },
                Enumerable.Empty<InstallableComponent>(),
                Enumerable.Empty<string>(),
                1024)
        {
        }

        public override bool CanInstallOnThisMachine()
        {
            // A machine only needs to pass one of the two checks; 32-bit Windows and unrecognised
            // releases fail both.
            return OsRules.IsServer2008R2OrLater || OsRules.IsWorkstationWin10OrLater;
        }
    }
}

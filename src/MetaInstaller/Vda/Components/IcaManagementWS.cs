namespace Obrotro.MetaInstaller.Vda.Components
{
    /// <summary>
    /// The single-session VDA (ICA stack for Windows desktops).
    /// </summary>
    public class IcaManagementWS : IcaManagement
    {
        public IcaManagementWS(InstallationManager manager)
            : base(manager, "Obrotro Virtual Delivery Agent (single-session)", @"x64\Virtual Desktop Components\IcaWS_x64.msi", "{0CFE02AF-F78E-4C23-89F7-39A46C62EEEF}", "{170EA12E-1348-45FB-A9DA-02824159B689}")
        {
        }

        /// <summary>
        /// Gets a value indicating whether the VDA is installed on a server release (multi-session, <see cref="IcaManagementTS"/>).
        /// </summary>
        public static bool ServerVdaInstallation
        {
            get { return InstallationEnvironment.IsServerOS; }
        }

        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsWorkstationWin10OrLater;
        }
    }
}

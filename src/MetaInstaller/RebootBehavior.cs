namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// How badly the machine needs a restart after the components installed so far, in rising order.
    /// </summary>
    public enum RebootBehavior
    {
        NoReboot,

        /// <summary>A component asked for a restart to complete its installation (Windows Installer 3010).</summary>
        RequireReboot,

        /// <summary>A restart has been started (Windows Installer 1641): nothing more can be installed before it.</summary>
        ImmediateReboot
    }
}

namespace Obrotro.MetaInstaller.Vda.Components
{
    /// <summary>
    /// The MCS I/O driver (write cache in memory for machines created by Machine Creation Services).
    /// </summary>
    public class McsIoComponent : OptionalComponent
    {
        public McsIoComponent(InstallationManager manager)
            : base(manager, "Obrotro MCS I/O Driver", @"x64\Virtual Desktop Components\McsIoDriver_x64.msi", "{954E7981-441F-4C34-8C0B-A67DE53A9FC1}", "{CEFA4CFB-E763-49F1-9550-9338322F03CF}")
        {
        }

        /// <summary>
        /// The driver's service key, relative to HKEY_LOCAL_MACHINE.
        /// </summary>
        internal const string DriverServiceKey = @"SYSTEM\CurrentControlSet\Services\ObrotroMcsIo";

        /// <summary>
        /// Gets a value indicating whether the driver can be installed: on a virtual machine that can take a VDA.
        /// </summary>
        public static bool IsInstallableOnThisMachine
        {
            get { return OsRules.IsSupportedOs && InstallationEnvironment.UserPrefs != null && InstallationEnvironment.UserPrefs.IsVirtualMachine; }
        }

        public override bool CanInstallOnThisMachine()
        {
            return IsInstallableOnThisMachine;
        }
    }
}

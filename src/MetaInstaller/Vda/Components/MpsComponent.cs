namespace Obrotro.MetaInstaller.Vda.Components
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// The Machine Identity Service that Machine Creation Services needs on a master image.
    /// </summary>
    public class MpsComponent : InstallableComponent
    {
        public MpsComponent(InstallationManager manager)
            : base(manager, "Obrotro Machine Identity Service", @"x64\Virtual Desktop Components\MachineIdentityService_x64.msi", "{DAA40836-0545-42EB-86FC-DA7CAE3FD9E5}", "{DA546CFC-1F0B-4F9B-8D9F-A9EAD37FCC22}")
        {
        }

        /// <summary>
        /// Gets a value indicating whether the MCS I/O driver is installed (its service is registered).
        /// </summary>
        public static bool IsMcsIoDriverInstalled
        {
            get
            {
                try
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(McsIoComponent.DriverServiceKey))
                    {
                        return key != null;
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceMsg("Cannot read the MCS I/O driver's service: {0}", ex.Message);
                    return false;
                }
            }
        }
    }
}

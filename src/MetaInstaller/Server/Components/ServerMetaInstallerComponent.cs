namespace Obrotro.MetaInstaller.Server.Components
{
    /// <summary>
    /// The Delivery Controller product's entry in Programs and Features.
    /// </summary>
    public class ServerMetaInstallerComponent : MetaInstallerComponent
    {
        public ServerMetaInstallerComponent(InstallationManager manager)
            : base(manager, ProductName.Server)
        {
        }

        /// <summary>
        /// Gets the entry's key, relative to HKEY_LOCAL_MACHINE.
        /// </summary>
        public string ServerMIArpKeyPath
        {
            get { return this.ArpKeyPath; }
        }
    }
}

namespace Obrotro.MetaInstaller.SPA.ComponentGroups
{
    /// <summary>
    /// The Secure Private Access product's entry in Programs and Features (installed by its own setup).
    /// </summary>
    public class SPAMetaInstallerComponent : MetaInstallerComponent
    {
        public SPAMetaInstallerComponent(InstallationManager manager)
            : base(manager, ProductName.SPA)
        {
        }
    }
}

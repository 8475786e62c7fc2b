namespace Obrotro.MetaInstaller.Vda.Components
{
    /// <summary>
    /// Backup and restore of the machine's VDA configuration.
    /// </summary>
    public class CtxBackupComponent : OptionalComponent
    {
        public CtxBackupComponent(InstallationManager manager)
            : base(manager, "Obrotro Backup and Restore", @"x64\Virtual Desktop Components\CtxBackup_x64.msi", "{15724859-8BC1-470F-A597-DC5102C3F054}", "{81C522F7-E0AE-449B-ACBE-01229ABD3EB3}")
        {
        }
    }
}

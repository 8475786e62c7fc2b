/*
 * Describes the User Credential Service package and limits it to Windows Server 2016 or later.
 */
namespace Obrotro.MetaInstaller.UserCredential.Components
{
    /// <summary>
    /// The User Credential Service.
    /// </summary>
    public class UserCredentialService : InstallableComponent
    {
        /// <summary>
        /// The arguments are the package path relative to the media root, then the product code and
        /// the upgrade code, as for the other Windows Installer components.
        /// </summary>
        public UserCredentialService(InstallationManager manager)
            : base(manager, "Obrotro User Credential Service", @"x64\User Credential Service\UserCredentialService_x64.msi", "{4595546B-96EA-4F04-9A6C-4E6AE7E6963B}", "{75CE1339-4A8E-4315-99DC-2F73B82E61AD}")
        {
        }

        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2016OrLater;
        }
    }
}

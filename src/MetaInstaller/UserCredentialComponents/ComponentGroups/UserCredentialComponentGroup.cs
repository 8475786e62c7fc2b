/*
 * Puts the User Credential Service on the installation options page as a group with that one
 * component, no optional components, port 80 only and a memory figure of 1024.
 */
namespace Obrotro.MetaInstaller.UserCredentialComponents.ComponentGroups
{
    using System.Linq;

    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.UserCredential.Components;

    /// <summary>
    /// The User Credential Service.
    /// </summary>
    public class UserCredentialComponentGroup : InstallableComponentGroup
    {
        /// <summary>
        /// Unlike the other web groups, this group does not list port 443.
        /// </summary>
        public UserCredentialComponentGroup(InstallationManager manager)
            : base(
                manager,
                PageStrings.InstallationOptions_Button_UserCredential_Title,
                "USERCREDENTIALSERVICE",
                new InstallableComponent[] { manager.GetComponent<UserCredentialService>() },
                Enumerable.Empty<InstallableComponent>(),
                new[] { "80" },
                1024)
        {
        }
    }
}

/*
 * Installs the cloud enrollment agent and passes it the user's enrollment token.
 */
namespace Obrotro.MetaInstaller.Vda.Components
{
    using System.Collections.Generic;

    /// <summary>
    /// Cloud enrollment of a VDA that connects out with an enrollment token.
    /// </summary>
    public class WebSocketTokenComponent : InstallableComponent
    {
        public WebSocketTokenComponent(InstallationManager manager)
            : base(manager, "Obrotro Cloud Enrollment Agent", @"x64\Virtual Desktop Components\WebSocketVda_x64.msi", "{72883A57-7A25-4AD4-87FF-C7C270EAB833}", "{FDBD6886-41D5-4A8D-A2D2-11254E29CEC0}")
        {
        }

        /// <summary>
        /// Adds only the token and leaves other properties to the base class.
        /// </summary>
        protected override void AddInstallProperties(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            // The value is copied unchanged. A null token still creates the key, with a null
            // value.
            properties["ENROLLMENT_TOKEN"] = prefs.WebSocketToken;
        }
    }
}

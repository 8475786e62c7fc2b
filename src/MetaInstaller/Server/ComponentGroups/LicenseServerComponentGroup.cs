/*
 * Offers the License Server as a group of one component with nothing optional. It declares four
 * ports of its own rather than the web ports 80 and 443 that most of the server groups use.
 */
namespace Obrotro.MetaInstaller.Server.ComponentGroups
{
    using System.Linq;

    using Obrotro.MetaInstaller.Server.Components;
    using Obrotro.MetaInstaller.UI.Resources;

    /// <summary>
    /// The License Server.
    /// </summary>
    public class LicenseServerComponentGroup : InstallableComponentGroup
    {
        /// <summary>
        /// The operating-system rule lives in LicenseServerComponent, which requires Windows Server
        /// 2016 or later.
        /// </summary>
        public LicenseServerComponentGroup(InstallationManager manager)
            : base(
                manager,
                PageStrings.InstallationOptions_Button_LicenseServerTitle,
                "LICENSESERVER",
                new InstallableComponent[] { manager.GetComponent<LicenseServerComponent>() },
                Enumerable.Empty<InstallableComponent>(),
                new[] { "7279", "27000", "8082", "8083" },
                2048)
        {
        }
    }
}

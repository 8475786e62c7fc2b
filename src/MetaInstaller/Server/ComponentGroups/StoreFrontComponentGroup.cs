/*
 * Offers StoreFront as a one-component group with ports 80 and 443. The component runs
 * StoreFront's own setup program instead of a Windows Installer package, so install, repair and
 * reconfigure all run that program again.
 */
namespace Obrotro.MetaInstaller.Server.ComponentGroups
{
    using System.Linq;

    using Obrotro.MetaInstaller.Server.Components;
    using Obrotro.MetaInstaller.UI.Resources;

    /// <summary>
    /// StoreFront, the store users start their applications and desktops from.
    /// </summary>
    public class StoreFrontComponentGroup : InstallableComponentGroup
    {
        /// <summary>
        /// Nothing optional is offered, hence the empty sequence.
        /// </summary>
        public StoreFrontComponentGroup(InstallationManager manager)
            : base(
                manager,
                PageStrings.InstallationOptions_Button_ObrotroStoreFront_Title,
                "STOREFRONT",
                new InstallableComponent[] { manager.GetComponent<StoreFrontComponent>() },
                Enumerable.Empty<InstallableComponent>(),
                new[] { "80", "443" },
                2048)
        {
        }
    }
}

/*
 * Groups the print server for the wizard: one required component taken from the manager, no
 * optional components, and the ports 7229 and 8080 passed to the base group.
 */
namespace Obrotro.MetaInstaller.PrintServer.ComponentGroups
{
    using System.Linq;

    using Obrotro.MetaInstaller.PrintServer.Components;
    using Obrotro.MetaInstaller.UI.Resources;

    /// <summary>
    /// The Universal Print Server.
    /// </summary>
    public class PrintServerComponentGroup : InstallableComponentGroup
    {
        public PrintServerComponentGroup(InstallationManager manager)
            : base(
                manager,
                PageStrings.InstallationOptions_Button_PrintController_Title,
                "UPSSERVER",
                new InstallableComponent[] { manager.GetComponent<PrintServerComponent>() },
                Enumerable.Empty<InstallableComponent>(),
                new[] { "7229", "8080" },
                1024)
        {
        }
    }
}

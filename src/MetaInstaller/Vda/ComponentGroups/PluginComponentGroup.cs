/*
 * Offers Workspace app on the VDA machine as a one-component group with no optional parts and no
 * ports declared.
 */
namespace Obrotro.MetaInstaller.Vda.ComponentGroups
{
    using System.Linq;

    using Obrotro.MetaInstaller.Vda.Components;

    /// <summary>
    /// Workspace app on the VDA machine.
    /// </summary>
    public class PluginComponentGroup : InstallableComponentGroup
    {
        /// <summary>
        /// The title is a literal string, not a PageStrings resource like the titles of the other
        /// groups.
        /// </summary>
        public PluginComponentGroup(InstallationManager manager)
            : base(
                manager,
                "Obrotro Workspace app",
                "PLUGINS",
                new InstallableComponent[] { manager.GetComponent<ObrotroWorkspaceAppComponent>() },
                Enumerable.Empty<InstallableComponent>(),
                Enumerable.Empty<string>(),
                1024)
        {
        }
    }
}

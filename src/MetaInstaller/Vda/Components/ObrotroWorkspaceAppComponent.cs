/*
 * Describes the Workspace app package as an installable component of the VDA.
 */
namespace Obrotro.MetaInstaller.Vda.Components
{
    /// <summary>
    /// Workspace app on the VDA.
    /// </summary>
    public class ObrotroWorkspaceAppComponent : InstallableComponent
    {
        /// <summary>
        /// Unlike the VDA packages, its MSI lies in its own Obrotro Workspace app folder.
        /// </summary>
        public ObrotroWorkspaceAppComponent(InstallationManager manager)
            : base(manager, "Obrotro Workspace app", @"x64\Obrotro Workspace app\ObrotroWorkspaceApp.msi", "{BEC1E126-3D76-4858-81EC-F13AC3B44F69}", "{3F5F0B69-F048-4B76-A0A1-B783CA7E650C}")
        {
        }
    }
}

/*
 * Describes the App-V integration as an optional component, identified by a display name, an MSI
 * path and two GUIDs.
 */
namespace Obrotro.MetaInstaller.Vda.Components
{
    /// <summary>
    /// The Microsoft App-V integration.
    /// </summary>
    public class APPvComponent : OptionalComponent
    {
        /// <summary>
        /// The package sits in the Virtual Desktop Components folder.
        /// </summary>
        public APPvComponent(InstallationManager manager)
            : base(manager, "Obrotro App-V Integration", @"x64\Virtual Desktop Components\AppV_x64.msi", "{2437ED5D-4D05-48ED-A2AC-DB4BFD6C6B6D}", "{D2D13989-58E0-40C2-AB40-F287CFDD07B6}")
        {
        }
    }
}

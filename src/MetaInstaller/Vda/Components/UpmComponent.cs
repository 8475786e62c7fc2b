/*
 * Describes Profile Management as an optional component, with its MSI path and two GUIDs.
 */
namespace Obrotro.MetaInstaller.Vda.Components
{
    /// <summary>
    /// Profile Management.
    /// </summary>
    public class UpmComponent : OptionalComponent
    {
        /// <summary>
        /// The package sits in the Virtual Desktop Components folder.
        /// </summary>
        public UpmComponent(InstallationManager manager)
            : base(manager, "Obrotro Profile Management", @"x64\Virtual Desktop Components\ProfileMgt_x64.msi", "{CE318A69-DC48-45A2-AFF7-343709E72104}", "{BD5ADA2F-A3DF-4AA5-BFC7-F42497D2A96E}")
        {
        }
    }
}

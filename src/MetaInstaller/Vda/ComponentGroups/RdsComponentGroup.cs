/*
 * Builds the multi-session VDA by giving VdaComponentGroup the IcaManagementTS stack and a memory
 * figure of 4096.
 */
namespace Obrotro.MetaInstaller.Vda.ComponentGroups
{
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.Vda.Components;

    /// <summary>
    /// The VDA for multi-session Windows (servers).
    /// </summary>
    public class RdsComponentGroup : VdaComponentGroup
    {
        /// <summary>
        /// The ports, the Broker Agent and the optional parts come from the base group.
        /// </summary>
        public RdsComponentGroup(InstallationManager manager)
            : base(manager, PageStrings.InstallationOptions_Button_VDARDS_Title, manager.GetComponent<IcaManagementTS>(), 4096)
        {
        }
    }
}

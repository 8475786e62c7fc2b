/*
 * Wraps the single-session desktop VDA as a component group, built on the manager's single
 * IcaManagementWS instance.
 */
namespace Obrotro.MetaInstaller.Vda.ComponentGroups
{
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.Vda.Components;

    /// <summary>
    /// The VDA for single-session Windows (desktops).
    /// </summary>
    public class XdsComponentGroup : VdaComponentGroup
    {
        /// <summary>
        /// The title comes from the installation options page strings, so the group shows that
        /// button's text.
        /// </summary>
        public XdsComponentGroup(InstallationManager manager)
            : base(manager, PageStrings.InstallationOptions_Button_VDAVDI_Title, manager.GetComponent<IcaManagementWS>(), 2048)
        {
        }
    }
}

/*
 * Groups Director for the installation options page. The first array is what the group always
 * installs; the second holds Remote Assistance, which the summary says is added only when the user
 * asks for it.
 */
namespace Obrotro.MetaInstaller.Server.ComponentGroups
{
    using Obrotro.MetaInstaller.Prerequisites;
    using Obrotro.MetaInstaller.Server.Components;
    using Obrotro.MetaInstaller.UI.Resources;

    /// <summary>
    /// Director, with Windows Remote Assistance when the user asks for it.
    /// </summary>
    public class DmcComponentGroup : InstallableComponentGroup
    {
        /// <summary>
        /// No operating-system check is made here; DMCComponent itself requires Windows Server 2016
        /// or later.
        /// </summary>
        public DmcComponentGroup(InstallationManager manager)
            : base(
                manager,
                PageStrings.InstallationOptions_Button_ObrotroDirector_Title,
                "DESKTOPDIRECTOR",
                new InstallableComponent[] { manager.GetComponent<DMCComponent>() },
                new InstallableComponent[] { manager.GetComponent<RemoteAssistanceComponent>() },
                new[] { "80", "443" },
                2048)
        {
        }
    }
}

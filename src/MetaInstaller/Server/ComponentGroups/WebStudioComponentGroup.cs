/*
 * Builds Web Studio's component inline from its package, not from a shared component class. It
 * passes the user's controller names into the package, so the browser console gets the controllers
 * it connects to.
 */
namespace Obrotro.MetaInstaller.Server.ComponentGroups
{
    using System.Linq;

    using Obrotro.MetaInstaller.UI.Resources;

    /// <summary>
    /// Web Studio, the management console in the browser, which connects to the controllers the user names.
    /// </summary>
    public class WebStudioComponentGroup : InstallableComponentGroup
    {
        /// <summary>
        /// addProperties receives the user's preferences and the package's property table, and sets
        /// CONTROLLERS to prefs.ControllerNames, the same value that DMCComponent passes to
        /// Director.
        /// </summary>
        public WebStudioComponentGroup(InstallationManager manager)
            : base(
                manager,
                PageStrings.InstallationOptions_Button_ObrotroWebStudio_Title,
                "WEBSTUDIO",
                new[]
                {
                    new InstallableComponent(
                        manager,
                        "Obrotro Web Studio",
                        @"x64\WebStudio\WebStudio_x64.msi",
                        "{466CAA76-E45F-4AEA-A09C-6367341A79DC}",
                        "{DB06C5A1-CD2D-4AB2-B837-C5459E28F973}",
                        addProperties: (prefs, properties) => properties["CONTROLLERS"] = prefs.ControllerNames)
                },
                Enumerable.Empty<InstallableComponent>(),
                new[] { "80", "443" },
                2048)
        {
        }

        /// <summary>
        /// Studio also accepts Windows 10 or later, but Web Studio is limited to a server operating
        /// system.
        /// </summary>
        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2016OrLater;
        }
    }
}

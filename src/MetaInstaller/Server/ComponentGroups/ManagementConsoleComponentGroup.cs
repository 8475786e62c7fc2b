namespace Obrotro.MetaInstaller.Server.ComponentGroups
{
    using System.Linq;

    using Obrotro.MetaInstaller.UI.Resources;

    /// <summary>
    /// Studio, the desktop management console.
    /// </summary>
    public class ManagementConsoleComponentGroup : InstallableComponentGroup
    {
        public ManagementConsoleComponentGroup(InstallationManager manager)
            : base(
                manager,
                PageStrings.InstallationOptions_Button_Console_Title,
                "DESKTOPSTUDIO",
                new[] { new InstallableComponent(manager, "Obrotro Studio", @"x64\DesktopStudio\Studio_x64.msi", "{1DBC5D8C-04FA-4F0B-BFDB-48ADD2333747}", "{6903EEAF-F8FD-4E36-A099-767680B8A948}") },
                Enumerable.Empty<InstallableComponent>(),
                Enumerable.Empty<string>(),
                1024)
        {
        }

        /// <summary>
        /// Determines whether Studio can be installed: 64-bit Windows Server 2012 or later, or Windows 10 or later.
        /// </summary>
        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2012OrLater || OsRules.IsWorkstationWin10OrLater;
        }
    }
}

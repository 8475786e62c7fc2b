namespace Obrotro.MetaInstaller.Vda.Components
{
    /// <summary>
    /// User Personalization Layer (the users' own applications on a pooled single-session desktop).
    /// </summary>
    public class UplComponent : OptionalComponent
    {
        public UplComponent(InstallationManager manager)
            : base(manager, "Obrotro User Personalization Layer", @"x64\User Personalization Layer\UPL_x64.msi", "{D88ED4B9-1AA8-44DC-A01C-66512CF7233C}", "{D4884138-840A-471E-83E3-A1AC2644EB0D}")
        {
        }

        /// <summary>
        /// Gets a value indicating whether it can be installed: on a single-session virtual machine.
        /// </summary>
        public static bool IsInstallableOnThisMachine
        {
            get { return OsRules.IsWorkstationWin10OrLater && InstallationEnvironment.UserPrefs != null && InstallationEnvironment.UserPrefs.IsVirtualMachine; }
        }

        public override bool CanInstallOnThisMachine()
        {
            return IsInstallableOnThisMachine;
        }
    }
}

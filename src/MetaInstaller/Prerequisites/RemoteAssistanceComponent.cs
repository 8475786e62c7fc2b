/*
 * Describes the Remote Assistance prerequisite: a package marked as a prerequisite, requested only
 * through the user's preferences, and allowed only on 64-bit servers.
 */
namespace Obrotro.MetaInstaller.Prerequisites
{
    /// <summary>
    /// Windows Remote Assistance, installed first when the user asks for it with Director (shadowing of user sessions).
    /// </summary>
    public class RemoteAssistanceComponent : InstallableComponent
    {
        public RemoteAssistanceComponent(InstallationManager manager)
            : base(manager, "Windows Remote Assistance", @"Support\RemoteAssistance\RemoteAssistance_x64.msi", "{F4B2A171-32A1-4F2E-9182-B3C986F2DF67}", "{F5AD3330-D6AB-4D87-B3C2-9B4BD0CA1C55}")
        {
        }

        public override bool IsPrerequisite
        {
            get { return true; }
        }

        public override bool IsRequested
        {
            // Null preferences count as not requested, so nothing is requested before the user has
            // made a choice.
            get { return InstallationEnvironment.UserPrefs != null && InstallationEnvironment.UserPrefs.InstallRemoteAssistance; }
        }

        public override int EstimatedInstallSeconds
        {
            get { return 120; }
        }

        public override bool CanInstallOnThisMachine()
        {
            // Any 64-bit server release qualifies, including Unknown, because unlike the OsRules
            // checks this one sets no minimum version.
            return InstallationEnvironment.IsServerOS && !InstallationEnvironment.IsX86();
        }
    }
}

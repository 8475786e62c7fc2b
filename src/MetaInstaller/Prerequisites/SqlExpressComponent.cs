/*
 * Describes the SQL Server Express prerequisite, which is requested through the user's preferences
 * and limited to 64-bit Windows Server 2016 or later; the Secure Private Access group lists it as
 * an optional component.
 */
namespace Obrotro.MetaInstaller.Prerequisites
{
    /// <summary>
    /// Microsoft SQL Server Express, installed first when the user asks for a local site database.
    /// </summary>
    public class SqlExpressComponent : InstallableComponent
    {
        public SqlExpressComponent(InstallationManager manager)
            : base(manager, "Microsoft SQL Server Express", @"Support\SQLExpress\SQLEXPR_x64.msi", "{389094E1-B2C9-42D9-B7BF-817EBFAEDFBF}", "{B182AE7D-3B0D-47C6-BC43-9F6D6BD59A97}")
        {
        }

        public override bool IsPrerequisite
        {
            get { return true; }
        }

        public override bool IsRequested
        {
            // Null preferences count as not requested.
            get { return InstallationEnvironment.UserPrefs != null && InstallationEnvironment.UserPrefs.InstallSqlServer; }
        }

        public override int EstimatedInstallSeconds
        {
            get { return 600; }
        }

        public override bool CanInstallOnThisMachine()
        {
            // Needs a 64-bit server whose release is known and at or after win2K16 in the OS
            // enum's order.
            return OsRules.IsServer2016OrLater;
        }
    }
}

/*
 * Groups the Session Recording server packages, each gated by its own preference flag, so the
 * user's feature choices decide which of the four packages run. The database and server packages
 * share one property callback for the recording database, the logging package writes the logging
 * database settings, and the policy console gets no properties. Both callbacks end with the
 * optional SQL sign-in properties and take the instance name from the same preference.
 */
namespace Obrotro.MetaInstaller.SRComponents.ComponentGroups
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The Session Recording server: the features the user chose (server, policy console, administrator logging,
    /// database) on the SQL Server instance the user gave.
    /// </summary>
    public class SRServerComponentGroup : InstallableComponentGroup
    {
        public SRServerComponentGroup(InstallationManager manager)
            : base(
                manager,
                "Session Recording Server",
                "SRSERVER",
                new[]
                {
                    new InstallableComponent(manager, "Obrotro Session Recording Database", @"x64\Session Recording\SsRecDatabase64.msi", "{C7F92A2C-A549-47BD-A7C8-8712373E6F2D}", "{C9A74D5A-5742-4CAA-8E46-3B85C6C18DE3}", prefs => prefs.InstallSRDatabase, AddDatabase),
                    new InstallableComponent(manager, "Obrotro Session Recording Server", @"x64\Session Recording\Broker64.msi", "{080C49AF-7456-404A-84B5-BC33DDB022F8}", "{B282B135-A7F2-48B8-B160-87A33A5FF19B}", prefs => prefs.InstallSRServer, AddDatabase),
                    new InstallableComponent(manager, "Obrotro Session Recording Administrator Logging", @"x64\Session Recording\SsRecLogging64.msi", "{0E1CB748-8DBB-41BE-8FEE-F46534BDDFF3}", "{76BDB038-CA1B-48C6-A79C-773DC3C4AB75}", prefs => prefs.InstallSRLogging, AddLogging),
                    new InstallableComponent(manager, "Obrotro Session Recording Policy Console", @"x64\Session Recording\PolicyConsole64.msi", "{C3D0A74E-A2A5-4436-8054-F2D8F7AC225A}", "{A46F5047-B09B-46C4-B414-44200B08BD04}", prefs => prefs.InstallSRPolicyConsole)
                },
                Enumerable.Empty<InstallableComponent>(),
                new[] { "80", "443" },
                4096)
        {
        }

        public override bool CanInstallOnThisMachine()
        {
            // Server-only: workstations are excluded, even though the player and agent groups
            // accept Windows 10 or 11.
            return OsRules.IsServer2008R2OrLater;
        }

        /// <summary>
        /// Used by both the database package and the server package, so both point at the same
        /// instance, database name and failover partner.
        /// </summary>
        private static void AddDatabase(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            properties["DATABASEINSTANCE"] = prefs.SRDatabaseInstanceName;
            properties["DATABASENAME"] = prefs.SRDatabaseName;
            properties["FAILOVERPARTNER"] = prefs.SRDatabaseFailoverPartner;
            AddSqlLogon(prefs, properties);
        }

        private static void AddLogging(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            properties["DATABASEINSTANCE"] = prefs.SRDatabaseInstanceName;
            properties["LOGGINGDATABASENAME"] = prefs.SRLoggingDatabaseName;
            properties["LOGGINGFAILOVERPARTNER"] = prefs.SRLoggingDatabaseFailoverPartner;
            // The flags become "1" or "0" strings; the logging database name and failover partner
            // come from preferences separate from those of the recording database.
            properties["ENABLE_LOGGING"] = prefs.EnableSRLogging ? "1" : "0";
            properties["ENABLE_FORCED_LOGGING"] = prefs.EnableForcedSRLogging ? "1" : "0";
            AddSqlLogon(prefs, properties);
        }

        private static void AddSqlLogon(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            // With SQL authentication off, neither SQL_USERNAME nor SQL_PASSWORD is written, so
            // neither key appears in the properties.
            if (prefs.EnableSQLServerAuthentication)
            {
                properties["SQL_USERNAME"] = prefs.SRSQLUserName;
                // The stored password is decrypted only here, when the properties are built; a
                // null or empty stored value sets the property to null instead of calling Decrypt.
                properties["SQL_PASSWORD"] = string.IsNullOrEmpty(prefs.SRSQLPassword) ? null : CoreUtilities.Decrypt(prefs.SRSQLPassword);
            }
        }
    }
}

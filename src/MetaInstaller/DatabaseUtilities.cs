/*
 * Checks a SQL Server instance and database by opening real connections through the private Open
 * helper. Open connects to master unless a database is given. It uses Windows authentication
 * unless both a user name and a password are supplied, and it disposes the connection when opening
 * fails. TryConnect turns exceptions into false plus the message and SQL error number, and
 * TestInstanceAndCredential moves refused-login errors into a separate output. TestUserPermission
 * queries server role membership, and TestInstanceAndDatabase reads the database's state and
 * mirroring partner, then reconnects with that database as the initial catalog. The checks log
 * their failures and report them through out or ref strings instead of throwing.
 */
namespace Obrotro.MetaInstaller
{
    using System;
    using System.Data.SqlClient;
    using System.Security;
    using Obrotro.MetaInstaller.UI.Resources;

    /// <summary>
    /// Checks the SQL Server instance and database the user entered for Session Recording, by connecting to them
    /// with Windows authentication or with the SQL Server login given.
    /// Each check returns true when it passed, false when it failed (with the reason in its message).
    /// </summary>
    public static class DatabaseUtilities
    {
        /// <summary>
        /// Used as the connection string's ConnectTimeout, so it limits how long each Open waits
        /// for an unreachable instance before the check fails.
        /// </summary>
        private const int ConnectTimeoutSeconds = 15;
        /// <summary>
        /// SqlException.Number that TestInstanceAndCredential treats as "instance reachable but
        /// login refused"; any other error number leaves its text in message.
        /// </summary>
        private const int LoginFailed = 18456;

        /// <summary>
        /// Connects to the instance with Windows authentication.
        /// </summary>
        public static bool? TestInstance(string instance, out string message)
        {
            int errorNumber;
            // No user name or password is passed, so Open sets IntegratedSecurity and the
            // installer's own account is tested; the SQL error number is not needed here.
            return TryConnect(instance, null, null, out message, out errorNumber);
        }

        /// <summary>
        /// Connects to the instance with a SQL Server login. When the instance answers but refuses the login,
        /// <paramref name="failoverErrorMessage"/> says so (and <paramref name="message"/> is empty).
        /// </summary>
        public static bool? TestInstanceAndCredential(string instance, string userName, SecureString password, out string message, out string failoverErrorMessage)
        {
            failoverErrorMessage = string.Empty;
            // Without both values Open would silently fall back to Windows authentication, so the
            // check fails here without connecting and reports the generic failed-test text as a
            // credential problem.
            if (string.IsNullOrEmpty(userName) || password == null)
            {
                message = string.Empty;
                failoverErrorMessage = PageStrings.AddressEntry_Test_Failed;
                return false;
            }

            int errorNumber;
            var result = TryConnect(instance, userName, password, out message, out errorNumber);
            // Only a refused login moves to failoverErrorMessage. A network or instance-name error
            // keeps its text in message and leaves failoverErrorMessage empty, so the two outputs
            // separate an unreachable instance from wrong credentials.
            if (result == false && errorNumber == LoginFailed)
            {
                failoverErrorMessage = message;
                message = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Checks that the login may create the Session Recording databases and their logins:
        /// it must be sysadmin, or both dbcreator and securityadmin.
        /// </summary>
        public static bool? TestUserPermission(string instance, ref string message, string userName, SecureString password)
        {
            try
            {
                // Connects to master with the given login; if userName or password is missing,
                // Open uses Windows authentication, so the roles checked are those of the running
                // account.
                using (var connection = Open(instance, null, userName, password))
                using (var command = new SqlCommand(
                    "SELECT IS_SRVROLEMEMBER('sysadmin'), IS_SRVROLEMEMBER('dbcreator'), IS_SRVROLEMEMBER('securityadmin')",
                    connection))
                using (var reader = command.ExecuteReader())
                {
                    // A SELECT without FROM yields one row; getting no row is still reported as a
                    // failed check.
                    if (!reader.Read())
                    {
                        message = PageStrings.AddressEntry_Test_Failed;
                        return false;
                    }

                    // IS_SRVROLEMEMBER returns 1, 0 or NULL, and IsMember counts only 1 as
                    // membership.
                    var sysadmin = IsMember(reader, 0);
                    var dbcreator = IsMember(reader, 1);
                    var securityadmin = IsMember(reader, 2);
                    Log.TraceMsg("SQL permissions on {0}: sysadmin={1} dbcreator={2} securityadmin={3}", instance, sysadmin, dbcreator, securityadmin);

                    // Example: dbcreator=1, securityadmin=0 and sysadmin=0 fails; sysadmin=1 alone
                    // passes, whatever the other two are.
                    if (sysadmin || (dbcreator && securityadmin))
                    {
                        message = string.Empty;
                        return true;
                    }

                    message = PageStrings.AddressEntry_Test_Failed;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Connection, login and query errors all land here, and the exception text becomes
                // the message shown to the user.
                Log.TraceMsg("SQL permission check on {0} failed: {1}", instance, ex.Message);
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks the database name and, when the database exists, that it can be used; returns its mirroring
        /// failover partner when it has one.
        /// </summary>
        public static bool? TestInstanceAndDatabase(string instance, string database, out string failoverPartner, out string failoverErrorMessage, string userName, SecureString password)
        {
            failoverPartner = string.Empty;
            failoverErrorMessage = string.Empty;

            // The name is checked locally first, so an invalid name fails without contacting the
            // server and is reported through failoverErrorMessage.
            if (!IsValidDatabaseName(database))
            {
                failoverErrorMessage = PageStrings.SRDbAndServerConfigPage_Error_DatabaseName_Invalid;
                return false;
            }

            try
            {
                // The first query runs in master, where sys.databases can be read even when the
                // target database does not exist yet.
                using (var connection = Open(instance, null, userName, password))
                using (var command = new SqlCommand(
                    "SELECT d.state_desc, m.mirroring_partner_instance FROM sys.databases d " +
                    "LEFT JOIN sys.database_mirroring m ON m.database_id = d.database_id WHERE d.name = @name",
                    connection))
                {
                    // The name is trimmed to match what IsValidDatabaseName accepted and what the
                    // second connection uses. It is passed as a parameter rather than inserted
                    // into the SQL text.
                    command.Parameters.AddWithValue("@name", database.Trim());
                    using (var reader = command.ExecuteReader())
                    {
                        // No row means the database does not exist; that counts as success because
                        // it will be created, and failoverPartner stays empty.
                        if (!reader.Read())
                        {
                            Log.TraceMsg("Database {0} does not exist on {1}; it will be created.", database, instance);
                            return true;
                        }

                        // state_desc is only logged; a database in any state still goes on to the
                        // login check below.
                        var state = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                        // The LEFT JOIN keeps databases that have no mirroring row; their partner
                        // column is NULL and becomes an empty string.
                        failoverPartner = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                        Log.TraceMsg("Database {0} on {1}: {2}, failover partner '{3}'", database, instance, state, failoverPartner);
                    }
                }

                // The existing database must accept this login.
                using (var connection = Open(instance, database.Trim(), userName, password))
                {
                    // Success only means Open did not throw; the connection is closed again on
                    // leaving the using block.
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Database check of {0} on {1} failed: {2}", database, instance, ex.Message);
                // A failure of either connection or of the query ends here. If the failure came
                // from the second connection, failoverPartner keeps the value already read.
                failoverErrorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Opens and immediately disposes a connection, returning true when that works. errorNumber
        /// stays 0 unless a SqlException occurs, so a comparison with LoginFailed only matches a
        /// real SQL error.
        /// </summary>
        private static bool? TryConnect(string instance, string userName, SecureString password, out string message, out int errorNumber)
        {
            errorNumber = 0;
            try
            {
                using (Open(instance, null, userName, password))
                {
                    message = string.Empty;
                    return true;
                }
            }
            catch (SqlException ex)
            {
                Log.TraceMsg("Cannot connect to SQL Server {0}: {1} ({2})", instance, ex.Message, ex.Number);
                errorNumber = ex.Number;
                message = ex.Message;
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions other than SqlException leave errorNumber at 0.
                Log.TraceMsg("Cannot connect to SQL Server {0}: {1}", instance, ex.Message);
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns an open connection that the caller must dispose. With pooling off, each check
        /// makes a fresh login attempt instead of reusing a pooled connection.
        /// </summary>
        private static SqlConnection Open(string instance, string database, string userName, SecureString password)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = (instance ?? string.Empty).Trim(),
                InitialCatalog = string.IsNullOrEmpty(database) ? "master" : database,
                ConnectTimeout = ConnectTimeoutSeconds,
                Pooling = false
            };

            SqlConnection connection;
            if (!string.IsNullOrEmpty(userName) && password != null)
            {
                // SqlCredential requires a read-only SecureString, so a writable password is
                // copied and the copy is made read-only, leaving the caller's instance writable.
                var readOnlyPassword = password.IsReadOnly() ? password : ReadOnlyCopy(password);
                connection = new SqlConnection(builder.ConnectionString, new SqlCredential(userName, readOnlyPassword));
            }
            else
            {
                builder.IntegratedSecurity = true;
                connection = new SqlConnection(builder.ConnectionString);
            }

            try
            {
                connection.Open();
                return connection;
            }
            catch
            {
                // The caller never receives a connection that failed to open, so it is disposed
                // here before the exception is rethrown.
                connection.Dispose();
                throw;
            }
        }

        private static SecureString ReadOnlyCopy(SecureString password)
        {
            var copy = password.Copy();
            copy.MakeReadOnly();
            return copy;
        }

        private static bool IsMember(SqlDataReader reader, int column)
        {
            // NULL, 0 or any value other than 1 counts as not a member.
            return !reader.IsDBNull(column) && Convert.ToInt32(reader.GetValue(column), System.Globalization.CultureInfo.InvariantCulture) == 1;
        }

        private static bool IsValidDatabaseName(string database)
        {
            if (string.IsNullOrWhiteSpace(database))
            {
                return false;
            }

            var name = database.Trim();
            // Example: " SRData " passes as "SRData", while "SR.Data" fails on the dot. Trimmed
            // names longer than 123 characters are also rejected.
            return name.Length <= 123 && name.IndexOfAny(new[] { '[', ']', '"', '\'', ';', '\\', '/', ':', '*', '?', '<', '>', '|', '.' }) < 0;
        }
    }
}

/*
 * Wraps PowerShell calls into the site's Delivery Controller services for upgrade checks. Each
 * query builds a script, runs it through PowerShellHost.Run with the snap-ins it needs, and turns
 * the output into a status, a version verdict, an id or test results. GetConfigTestModulePath and
 * GetEnvTestModulePath store registry-derived module paths in static fields. The calls that load
 * those two snap-ins read these fields, so the path getters should run first; until then the
 * fields are null. RunAllEnvironmentTests builds a dictionary of suite results, which
 * ProcessResults tallies into the static counters and PrintFailureDetails writes to the log.
 */
namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Runs the site's environment tests and the site checks before a Delivery Controller upgrade.
    /// The tests run on this controller through its PowerShell snap-ins (the EnvTest, Configuration,
    /// Broker and Monitor services of the site). When they cannot be reached the calls report so
    /// (<see cref="SiteUpgradeStatus.ServiceNotRunning"/>, <see cref="InvalidOperationException"/>, ...).
    /// </summary>
    public static class EnvTestHelper
    {
        /// <summary>
        /// Verdicts shared by the three version checks. DBVersionNotDetected covers a missing
        /// connection string, an unreadable server version, an empty Monitor status, or no parsable
        /// LocalDB version.
        /// </summary>
        public enum DBVersionResult
        {
            DBVersionNotDetected,
            DBVersionSupported,
            DBVersionNotSupported,

            /// <summary>The site database is newer than the locally installed Monitor service.</summary>
            Remote_SP_GreaterThanLocalInst
        }

        /// <summary>
        /// Names handed to PowerShellHost.SnapIn; the Configuration and EnvTest names are also
        /// appended to SnapInRegistrationKey to find their ModuleName registry values.
        /// </summary>
        private const string EnvTestSnapIn = "Obrotro.EnvTest.Admin.V1";
        private const string ConfigurationSnapIn = "Obrotro.Configuration.Admin.V2";
        private const string BrokerSnapIn = "Obrotro.Broker.Admin.V2";
        private const string MonitorSnapIn = "Obrotro.Monitor.Admin.V1";
        /// <summary>
        /// The trailing backslash lets a snap-in name be appended directly to form its registration
        /// key.
        /// </summary>
        private const string SnapInRegistrationKey = @"SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns\";

        // Oldest SQL Server (major version) the new release supports for the site database: SQL Server 2016.
        private const int MinimumSqlServerMajorVersion = 13;

        // Oldest SQL Server Express LocalDB (major version) the Local Host Cache of the new release supports: 2017.
        private const int MinimumLocalDbMajorVersion = 14;

        /// <summary>
        /// Each subkey under this key whose name parses as a Version counts as one installed
        /// LocalDB version.
        /// </summary>
        private const string LocalDbVersionsKey = @"SOFTWARE\Microsoft\Microsoft SQL Server Local DB\Installed Versions";

        /// <summary>
        /// Null until the matching Get...ModulePath method runs, and also null when the snap-in's
        /// ModuleName value is missing; ConfigSnapIn and RunAllEnvironmentTests pass these fields
        /// along as they are.
        /// </summary>
        private static string _configTestModulePath;
        private static string _envTestModulePath;

        /// <summary>
        /// The five counters are set only by ProcessResults and count suites, not individual tests.
        /// TotalTestCount always equals the sum of the other four, because each suite increments
        /// exactly one of them.
        /// </summary>
        public static int FailedTestCount { get; private set; }

        public static int SuccessTestCount { get; private set; }

        public static int NotRunTestCount { get; private set; }

        public static int WarnTestCount { get; private set; }

        public static int TotalTestCount { get; private set; }

        /// <summary>
        /// Finds where the Configuration service's PowerShell snap-in (which holds the site checks) is registered.
        /// </summary>
        public static void GetConfigTestModulePath()
        {
            _configTestModulePath = GetSnapInModulePath(ConfigurationSnapIn);
            Log.TraceMsg("Configuration snap-in: {0}", _configTestModulePath ?? "(not registered)");
        }

        /// <summary>
        /// Finds where the EnvTest service's PowerShell snap-in (which runs the site's tests) is registered.
        /// </summary>
        public static void GetEnvTestModulePath()
        {
            _envTestModulePath = GetSnapInModulePath(EnvTestSnapIn);
            Log.TraceMsg("EnvTest snap-in: {0}", _envTestModulePath ?? "(not registered)");
        }

        /// <summary>
        /// Asks the Configuration service whether the site's database has already been upgraded by another controller.
        /// </summary>
        public static SiteUpgradeStatus GetSiteUpgradeStatus()
        {
            try
            {
                // RunScalar returns the first output object as a string, or null when the script
                // writes nothing.
                var status = RunScalar(
                    new[] { ConfigSnapIn() },
                    "[string](Get-ConfigServiceStatus).ServiceStatus");
                Log.TraceMsg("Configuration service status: {0}", status);

                // Any other text, including null when nothing came back, is reported as the
                // service not running.
                switch (status)
                {
                    case "DBNewerVersionThanService":
                        return SiteUpgradeStatus.AlreadyUpgraded;
                    case "OK":
                        return SiteUpgradeStatus.NotUpgraded;
                    default:
                        return SiteUpgradeStatus.ServiceNotRunning;
                }
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the site's upgrade status: {0}", ex.Message);
                // The exception chain decides between PermissionDenied, ServiceInstanceIssue and
                // ServiceNotRunning.
                return StatusFromException(ex);
            }
        }

        public static string GetSiteId()
        {
            try
            {
                // No output and any exception both yield an empty string; only the exception case
                // is logged.
                return RunScalar(new[] { ConfigSnapIn() }, "[string](Get-ConfigSite).SiteGuid") ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the site id: {0}", ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the version of the Delivery Controller installed on this machine, as the site knows it.
        /// </summary>
        public static string GetControllerSrcVersion()
        {
            try
            {
                // The local FQDN goes inside a single-quoted PowerShell string, so each single
                // quote in it is doubled (a'b becomes a''b) to keep the literal intact.
                var script = string.Format(
                    CultureInfo.InvariantCulture,
                    "[string](Get-BrokerController -DNSName '{0}').ControllerVersion",
                    CoreUtilities.GetFqdnForLocalhost().Replace("'", "''"));
                // The Broker snap-in is loaded with a null module path, unlike the Configuration
                // and EnvTest snap-ins, which use the paths found in the registry.
                return RunScalar(new[] { new PowerShellHost.SnapIn(BrokerSnapIn, null) }, script) ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot read the controller's version: {0}", ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks the SQL Server version of the site's database.
        /// </summary>
        public static DBVersionResult IsDBVersionSupported()
        {
            // There is no try block here: failures to run the script or to open the connection
            // propagate to the caller.
            var connectionString = RunScalar(new[] { ConfigSnapIn() }, "[string](Get-ConfigDBConnection)");
            if (string.IsNullOrEmpty(connectionString))
            {
                Log.TraceMsg("The site's database connection is not configured.");
                return DBVersionResult.DBVersionNotDetected;
            }

            // The connection string comes from the site's configuration, so this opens the site
            // database with whatever authentication that string names.
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                Version version;
                // ServerVersion text such as "15.00.2000" parses to major 15, which is at least 13
                // and gives Supported; "12.00.6024" gives NotSupported.
                if (!Version.TryParse(connection.ServerVersion, out version))
                {
                    Log.TraceMsg("Unreadable SQL Server version '{0}'.", connection.ServerVersion);
                    return DBVersionResult.DBVersionNotDetected;
                }

                Log.TraceMsg("Site database SQL Server version {0}, minimum {1}.", version, MinimumSqlServerMajorVersion);
                return version.Major >= MinimumSqlServerMajorVersion
                    ? DBVersionResult.DBVersionSupported
                    : DBVersionResult.DBVersionNotSupported;
            }
        }

        /// <summary>
        /// Checks whether the site's Monitor database is newer than the Monitor service installed here, so that
        /// the new Monitor features can be installed on their own.
        /// </summary>
        public static DBVersionResult IsDBVersionSupportedForIndependentMonitor()
        {
            // Not wrapped in try, so a failure to run the Monitor script propagates to the caller.
            var status = RunScalar(
                new[] { new PowerShellHost.SnapIn(MonitorSnapIn, null) },
                "[string](Get-MonitorServiceStatus).ServiceStatus");
            Log.TraceMsg("Monitor service status: {0}", status);

            // Null or empty output means nothing was detected; any other unlisted status is
            // treated as not supported.
            switch (status)
            {
                case "DBNewerVersionThanService":
                    return DBVersionResult.Remote_SP_GreaterThanLocalInst;
                case "OK":
                    return DBVersionResult.DBVersionSupported;
                case null:
                case "":
                    return DBVersionResult.DBVersionNotDetected;
                default:
                    return DBVersionResult.DBVersionNotSupported;
            }
        }

        /// <summary>
        /// Checks the SQL Server Express LocalDB versions installed for the Local Host Cache.
        /// </summary>
        public static DBVersionResult IsSqlLocalDBVersionSupported()
        {
            // Collects every installed LocalDB version from the keys returned; subkeys whose names
            // do not parse as a version are skipped.
            var versions = new List<Version>();
            foreach (var key in RegistryUtilities.OpenLocalMachineKeys(LocalDbVersionsKey))
            {
                // Each key returned by OpenLocalMachineKeys is disposed once its subkey names are
                // read.
                using (key)
                {
                    foreach (var name in key.GetSubKeyNames())
                    {
                        Version version;
                        if (Version.TryParse(name, out version))
                        {
                            versions.Add(version);
                        }
                    }
                }
            }

            if (versions.Count == 0)
            {
                return DBVersionResult.DBVersionNotDetected;
            }

            // Only the newest version decides: with 13.0 and 15.0 installed, 15 is at least 14, so
            // the result is Supported even though 13.0 alone would fail.
            var newest = versions.Max();
            Log.TraceMsg("Newest SQL Server Express LocalDB: {0}, minimum {1}.", newest, MinimumLocalDbMajorVersion);
            return newest.Major >= MinimumLocalDbMajorVersion ? DBVersionResult.DBVersionSupported : DBVersionResult.DBVersionNotSupported;
        }

        /// <summary>
        /// Looks for machine catalogs whose machines use a hosting connection that no longer exists in the site;
        /// the upgrade cannot convert them. Each one found is written to the log.
        /// </summary>
        public static bool IsUnsupportedSiteConfigurationPresent()
        {
            // Collects the Uids of existing hosting connections, then emits the distinct catalog
            // names of machines whose HypervisorConnectionUid is set but not among them. Machines
            // with no connection are ignored, and -MaxRecordCount raises the cmdlet's record limit
            // so that all machines are examined.
            const string Script =
                "$connections = @(Get-BrokerHypervisorConnection | ForEach-Object { $_.Uid }); " +
                "Get-BrokerMachine -MaxRecordCount 1000000 | " +
                "Where-Object { $_.HypervisorConnectionUid -and ($connections -notcontains $_.HypervisorConnectionUid) } | " +
                "ForEach-Object { [string]$_.CatalogName } | Sort-Object -Unique";
            try
            {
                var catalogs = PowerShellHost.Run(new[] { new PowerShellHost.SnapIn(BrokerSnapIn, null) }, invoke => invoke(Script))
                    .Select(o => Convert.ToString(o, CultureInfo.InvariantCulture))
                    .ToList();
                foreach (var catalog in catalogs)
                {
                    Log.TraceErr("Machine catalog '{0}' uses a hosting connection that does not exist in the site.", catalog);
                }

                return catalogs.Count > 0;
            }
            catch (Exception ex)
            {
                Log.TraceMsg("Cannot check the site's hosting connections: {0}", ex.Message);
                // A failure to run the check is logged and reported as "nothing unsupported
                // found", so the caller sees false in both cases.
                return false;
            }
        }

        /// <summary>
        /// Discovers the site's test suites and runs them one after another on the EnvTest service, reporting progress
        /// after each one; stops between suites when <paramref name="isCanceled"/> says so.
        /// </summary>
        public static Dictionary<TestDefinition, List<TestResult>> RunAllEnvironmentTests(Action<EnvTestProgressModel> progress, Func<bool> isCanceled)
        {
            var snapIns = new[] { new PowerShellHost.SnapIn(EnvTestSnapIn, _envTestModulePath) };
            // Only the EnvTest snap-in is loaded, using the path from GetEnvTestModulePath. A null
            // isCanceled is replaced by a function that never cancels, so RunTests can call it
            // unconditionally.
            return PowerShellHost.Run(snapIns, invoke => RunTests(invoke, progress, isCanceled ?? (() => false)));
        }

        /// <summary>
        /// Counts the test suites by outcome (a suite counts as failed when any of its tests failed, else as warned
        /// when any warned, else as not run when none ran, else as successful).
        /// </summary>
        public static void ProcessResults(Dictionary<TestDefinition, List<TestResult>> results)
        {
            // A null dictionary resets every counter to zero.
            int failed = 0, success = 0, notRun = 0, warn = 0;
            if (results != null)
            {
                foreach (var entry in results)
                {
                    // Classify returns only Passed, Warning, NotRun or Failed, so the default
                    // branch counts Failed suites.
                    switch (Classify(entry.Value))
                    {
                        case TestResultStatus.Passed:
                            success++;
                            break;
                        case TestResultStatus.Warning:
                            warn++;
                            break;
                        case TestResultStatus.NotRun:
                            notRun++;
                            break;
                        default:
                            failed++;
                            break;
                    }
                }
            }

            FailedTestCount = failed;
            SuccessTestCount = success;
            NotRunTestCount = notRun;
            WarnTestCount = warn;
            TotalTestCount = results == null ? 0 : results.Count;
            Log.TraceMsg("Site tests: {0} total, {1} successful, {2} with warnings, {3} failed, {4} not run.", TotalTestCount, success, warn, failed, notRun);
        }

        /// <summary>
        /// Writes every failed or warned test with its explanations to the log.
        /// </summary>
        public static void PrintFailureDetails(Dictionary<TestDefinition, List<TestResult>> results)
        {
            if (results == null)
            {
                return;
            }

            foreach (var entry in results)
            {
                // Passed and NotRun results are skipped; Warning, Failed, Error and Unknown
                // results are logged with every component explanation below them.
                foreach (var result in entry.Value.Where(r => r.ResultStatus != TestResultStatus.Passed && r.ResultStatus != TestResultStatus.NotRun))
                {
                    Log.TraceErr("Site test {0} / {1}: {2}", entry.Key, result.TestId, result.ResultStatus);
                    foreach (var component in result.TestComponents)
                    {
                        foreach (var componentResult in component.TestComponentResults)
                        {
                            Log.TraceErr("    {0}", componentResult.Explanation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Precedence is all-NotRun, then any real failure, then any warning. Examples: an empty
        /// list gives NotRun; [Passed, Unknown] gives Failed; [Passed, Warning] gives Warning;
        /// [NotRun, Passed] gives Passed.
        /// </summary>
        internal static TestResultStatus Classify(IList<TestResult> results)
        {
            if (results == null || results.Count == 0 || results.All(r => r.ResultStatus == TestResultStatus.NotRun))
            {
                return TestResultStatus.NotRun;
            }

            if (results.Any(r => r.ResultStatus != TestResultStatus.Passed && r.ResultStatus != TestResultStatus.Warning && r.ResultStatus != TestResultStatus.NotRun))
            {
                return TestResultStatus.Failed;
            }

            return results.Any(r => r.ResultStatus == TestResultStatus.Warning) ? TestResultStatus.Warning : TestResultStatus.Passed;
        }

        private static Dictionary<TestDefinition, List<TestResult>> RunTests(Func<string, IList<object>> invoke, Action<EnvTestProgressModel> progress, Func<bool> isCanceled)
        {
            // Each discovered target is emitted as a hashtable of three strings, which become the
            // arguments of RunSuite's New-EnvTestDiscoveryTargetDefinition call.
            const string DiscoveryScript =
                "Get-EnvTestDiscoveryTargetsForSite | ForEach-Object { @{ " +
                "TestSuiteId = [string]$_.TestSuiteId; TargetIdType = [string]$_.TargetIdType; TargetId = [string]$_.TargetId } }";

            // Only output items that are IDictionary<string, object> become definitions; anything
            // else is dropped, and missing keys turn into empty strings.
            var definitions = invoke(DiscoveryScript)
                .OfType<IDictionary<string, object>>()
                .Select(d => new TestDefinition(GetString(d, "TestSuiteId"), GetString(d, "TargetIdType"), GetString(d, "TargetId")))
                .ToList();
            Log.TraceMsg("{0} site test suites discovered.", definitions.Count);

            // Progress is reported once before any suite runs, with TestsAvailable set, and again
            // after each suite. The same model instance is passed every time and changed in place.
            var model = new EnvTestProgressModel { TestsAvailable = definitions.Count };
            var results = new Dictionary<TestDefinition, List<TestResult>>();
            if (progress != null)
            {
                progress(model);
            }

            foreach (var definition in definitions)
            {
                // Cancellation is checked only between suites, so a running suite finishes first;
                // the returned dictionary then holds only the suites that completed.
                if (isCanceled())
                {
                    Log.TraceMsg("Site tests canceled after {0} of {1} suites.", model.TestsCompleted, model.TestsAvailable);
                    break;
                }

                // RunSuite returns a list for every suite except on access errors, so one broken
                // suite does not stop the loop.
                var suiteResults = RunSuite(invoke, definition);
                results[definition] = suiteResults;

                model.TestsCompleted++;
                switch (Classify(suiteResults))
                {
                    case TestResultStatus.Passed:
                        model.TestsSucceeded++;
                        break;
                    case TestResultStatus.Warning:
                        model.TestsWithWarnings++;
                        break;
                    case TestResultStatus.NotRun:
                        model.TestsNotRun++;
                        break;
                    default:
                        model.TestsFailed++;
                        break;
                }

                if (progress != null)
                {
                    progress(model);
                }
            }

            return results;
        }

        private static List<TestResult> RunSuite(Func<string, IList<object>> invoke, TestDefinition definition)
        {
            // Values go into single-quoted PowerShell strings after Quote doubles their quotes,
            // and doubled braces are string.Format escapes for literal PowerShell braces. Each
            // result is flattened to a hashtable with TestId, ResultStatus and TestComponents. The
            // leading comma keeps each component's explanations as one nested array instead of
            // letting PowerShell unroll them.
            var script = string.Format(
                CultureInfo.InvariantCulture,
                "$definition = New-EnvTestDiscoveryTargetDefinition -TestSuiteId '{0}' -TargetIdType '{1}' -TargetId '{2}'; " +
                "$task = Start-EnvTestTask -InputObject $definition -ExcludeNotRunTests; " +
                "foreach ($result in $task.TestResults) {{ @{{ " +
                "TestId = [string]$result.TestId; ResultStatus = [string]$result.ResultStatus; " +
                "TestComponents = @(foreach ($component in $result.TestComponents) {{ ,@(foreach ($componentResult in $component.TestComponentResults) {{ [string]$componentResult.Explanation }}) }}) }} }}",
                Quote(definition.TestSuiteId),
                Quote(definition.TargetIdType),
                Quote(definition.TargetId));

            try
            {
                return invoke(script)
                    .OfType<IDictionary<string, object>>()
                    .Select(ToTestResult)
                    .ToList();
            }
            catch (UnauthorizedAccessException)
            {
                // Access errors are rethrown, so they end the whole run instead of being recorded
                // against a single suite.
                throw;
            }
            catch (Exception ex)
            {
                // The suite could not run: record it as an error with the reason, and go on with the other suites.
                Log.TraceErr("Site test suite {0} could not run: {1}", definition, ex);
                // The full exception text becomes the only explanation. The synthetic result uses
                // the suite id as its TestId and status Error, which Classify counts as failed.
                var explanation = new[] { new TestComponentResult(ex.ToString()) };
                return new List<TestResult>
                {
                    new TestResult(definition.TestSuiteId, TestResultStatus.Error, new[] { new TestComponent(explanation) })
                };
            }
        }

        private static TestResult ToTestResult(IDictionary<string, object> values)
        {
            var components = new List<TestComponent>();
            object rawComponents;
            // Components are read only when present as an enumerable. A string is not
            // IEnumerable<object>, so a lone string component takes the single-value branch and
            // becomes a one-element list.
            if (values.TryGetValue("TestComponents", out rawComponents) && rawComponents is IEnumerable<object>)
            {
                foreach (var rawComponent in (IEnumerable<object>)rawComponents)
                {
                    var explanations = rawComponent is IEnumerable<object>
                        ? ((IEnumerable<object>)rawComponent).Select(e => Convert.ToString(e, CultureInfo.InvariantCulture))
                        : new[] { Convert.ToString(rawComponent, CultureInfo.InvariantCulture) };
                    // Null explanations become empty strings so that every TestComponentResult has
                    // text.
                    components.Add(new TestComponent(explanations.Select(e => new TestComponentResult(e ?? string.Empty)).ToList()));
                }
            }

            // Missing TestId or ResultStatus keys become empty strings, and an empty status parses
            // as Unknown.
            return new TestResult(GetString(values, "TestId"), ParseStatus(GetString(values, "ResultStatus")), components);
        }

        private static TestResultStatus ParseStatus(string status)
        {
            // Matching is trimmed and case-insensitive: " completedWithWarnings " maps to Warning.
            // Null, empty or unlisted text maps to Unknown, which Classify counts as failed.
            switch ((status ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "PASSED":
                case "SUCCESS":
                case "SUCCESSFUL":
                case "COMPLETED":
                    return TestResultStatus.Passed;
                case "WARNING":
                case "COMPLETEDWITHWARNINGS":
                    return TestResultStatus.Warning;
                case "FAILED":
                case "FAILURE":
                    return TestResultStatus.Failed;
                case "ERROR":
                    return TestResultStatus.Error;
                case "NOTRUN":
                    return TestResultStatus.NotRun;
                default:
                    return TestResultStatus.Unknown;
            }
        }

        private static string GetString(IDictionary<string, object> values, string name)
        {
            object value;
            // A missing key yields an empty string, and Convert.ToString also turns a null value
            // into an empty string.
            return values.TryGetValue(name, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
        }

        private static string Quote(string value)
        {
            // PowerShell escapes a single quote inside a single-quoted string by doubling it; null
            // becomes an empty string.
            return (value ?? string.Empty).Replace("'", "''");
        }

        private static string RunScalar(IEnumerable<PowerShellHost.SnapIn> snapIns, string script)
        {
            var output = PowerShellHost.Run(snapIns, invoke => invoke(script));
            // Only the first output object is kept and later ones are ignored; no output gives
            // null, which callers turn into NotDetected, an empty string or ServiceNotRunning.
            return output.Count == 0 ? null : Convert.ToString(output[0], CultureInfo.InvariantCulture);
        }

        private static PowerShellHost.SnapIn ConfigSnapIn()
        {
            return new PowerShellHost.SnapIn(ConfigurationSnapIn, _configTestModulePath);
        }

        private static string GetSnapInModulePath(string snapIn)
        {
            // Null when the registry value is missing or is not a string.
            return RegistryUtilities.GetRegValue(SnapInRegistrationKey + snapIn, "ModuleName") as string;
        }

        private static SiteUpgradeStatus StatusFromException(Exception ex)
        {
            // Walks from the outer exception inward, testing permission signs before the
            // service-instance message at each level, and the first match wins. For example, a
            // wrapper whose inner exception says "Access is denied" maps to PermissionDenied.
            for (var inner = ex; inner != null; inner = inner.InnerException)
            {
                if (inner is UnauthorizedAccessException
                    || inner.Message.IndexOf("Insufficient administrative privilege", StringComparison.OrdinalIgnoreCase) >= 0
                    || inner.Message.IndexOf("Access is denied", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return SiteUpgradeStatus.PermissionDenied;
                }

                if (inner.Message.IndexOf("None of the service instances", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return SiteUpgradeStatus.ServiceInstanceIssue;
                }
            }

            // No match anywhere in the chain falls back to ServiceNotRunning, the same result as
            // an unrecognised status.
            return SiteUpgradeStatus.ServiceNotRunning;
        }
    }
}

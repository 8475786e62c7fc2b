namespace Obrotro.MetaInstaller
{
    using System;
    using System.Globalization;
    using Obrotro.MetaInstaller.Analytics;

    /// <summary>
    /// Collects what happened to the site tests before a Controller upgrade (site, controller version, result,
    /// reason for ignoring them) and records it with the installer's analytics session, which is kept on this machine.
    /// </summary>
    public static class SiteUpgradeController
    {
        private static readonly object SyncRoot = new object();

        private static DateTime? _started;
        private static DateTime? _finished;
        private static string _siteGuid = string.Empty;
        private static string _controllerVersion = string.Empty;
        private static string _testResult = string.Empty;
        private static string _ignoreReason = string.Empty;

        /// <summary>
        /// Gets a value indicating whether the current run of the tests has finished.
        /// </summary>
        public static bool IsTestCompleted { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the outcome has been recorded.
        /// </summary>
        public static bool IsResultUploaded { get; private set; }

        /// <summary>
        /// Starts a record (keeps what was already set).
        /// </summary>
        public static void Init()
        {
            lock (SyncRoot)
            {
                if (_started == null)
                {
                    _started = DateTime.UtcNow;
                }
            }
        }

        public static void SetSiteGuid(string siteGuid)
        {
            lock (SyncRoot)
            {
                _siteGuid = siteGuid ?? string.Empty;
            }
        }

        public static void SetControllerVersion(string version)
        {
            lock (SyncRoot)
            {
                _controllerVersion = version ?? string.Empty;
            }
        }

        /// <summary>
        /// Sets the tests' outcome ("Pass", "Fail", "Ignore").
        /// </summary>
        public static void SetTestResult(string result)
        {
            lock (SyncRoot)
            {
                Init();
                _testResult = result ?? string.Empty;
            }
        }

        /// <summary>
        /// Sets why the tests' outcome does not block the upgrade ("Skipped", "AlreadyUpgraded", "PermissionDenied", "None", ...).
        /// </summary>
        public static void SetIgnoreReason(string reason)
        {
            lock (SyncRoot)
            {
                Init();
                _ignoreReason = reason ?? string.Empty;
            }
        }

        /// <summary>
        /// Marks the run of the tests as finished.
        /// </summary>
        public static void Finish()
        {
            lock (SyncRoot)
            {
                Init();
                _finished = DateTime.UtcNow;
                IsTestCompleted = true;
            }
        }

        /// <summary>
        /// Forgets the current record (the user stopped the tests).
        /// </summary>
        public static void ClearData()
        {
            lock (SyncRoot)
            {
                _started = null;
                _finished = null;
                _siteGuid = string.Empty;
                _controllerVersion = string.Empty;
                _testResult = string.Empty;
                _ignoreReason = string.Empty;
                IsTestCompleted = false;
                IsResultUploaded = false;
            }
        }

        /// <summary>
        /// Records the outcome with the analytics session.
        /// </summary>
        public static void UploadSiteUpgradeTelemetry()
        {
            string value;
            int seconds;
            bool passed;
            lock (SyncRoot)
            {
                var started = _started ?? DateTime.UtcNow;
                var finished = _finished ?? DateTime.UtcNow;
                seconds = (int)Math.Max(0, (finished - started).TotalSeconds);
                passed = string.Equals(_testResult, "Pass", StringComparison.OrdinalIgnoreCase);
                value = string.Format(
                    CultureInfo.InvariantCulture,
                    "site={0};controller={1};result={2};ignore={3}",
                    _siteGuid,
                    _controllerVersion,
                    _testResult,
                    _ignoreReason);
                IsResultUploaded = true;
            }

            Session.Controller.AddPkgEvent("SiteUpg", "sitetest", "Controller", seconds, value, passed);
            Log.TraceMsg("Site upgrade record: {0}", value);
        }
    }
}

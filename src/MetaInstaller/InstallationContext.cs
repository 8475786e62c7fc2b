namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The state of an install run shared by the engine and the pages: errors that did not stop it, the restart it
    /// needs, and the error that stopped it.
    /// </summary>
    public class InstallationContext
    {
        private readonly object _syncRoot = new object();
        private readonly List<Exception> _nonfatalErrors = new List<Exception>();
        private RebootBehavior _rebootLevel;

        public InstallationContext()
        {
            this.UI = new InstallationUIState();
        }

        /// <summary>
        /// Gets what the run leaves for the pages (the error that stopped it).
        /// </summary>
        public InstallationUIState UI { get; private set; }

        /// <summary>
        /// Gets a value indicating whether something failed that did not stop the run.
        /// </summary>
        public bool InstallNonfatalError
        {
            get
            {
                lock (this._syncRoot)
                {
                    return this._nonfatalErrors.Count > 0;
                }
            }
        }

        /// <summary>
        /// Gets the restart the components installed so far need.
        /// </summary>
        public RebootBehavior RebootLevel
        {
            get
            {
                lock (this._syncRoot)
                {
                    return this._rebootLevel;
                }
            }
        }

        /// <summary>
        /// Records a failure that does not stop the run.
        /// </summary>
        public void RecordNonfatalError(Exception ex)
        {
            Log.TraceErr("Non-fatal installation error: {0}", ex.Message);
            lock (this._syncRoot)
            {
                this._nonfatalErrors.Add(ex);
            }
        }

        /// <summary>
        /// Records that the machine needs the given restart; the highest level asked for is kept.
        /// </summary>
        public void RequireReboot(RebootBehavior level)
        {
            lock (this._syncRoot)
            {
                if (level > this._rebootLevel)
                {
                    Log.TraceMsg("Restart needed: {0}", level);
                    this._rebootLevel = level;
                }
            }
        }

        /// <summary>
        /// Records that the run was stopped by <paramref name="ex"/>; the pages show it as the run's error.
        /// </summary>
        public void RecordInstallAsAborted(Exception ex)
        {
            Log.TraceErr("Installation aborted: {0}", ex.Message);
            this.UI.Error = ex;
        }
    }
}

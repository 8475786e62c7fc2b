/*
 * Collects package events in memory for one installer run and, when Close is called, appends them
 * as text to a file in the log folder. NewPkgEvent creates an event and adds it to the list,
 * ClosePkgEvent sets its status, message and outcome, and AddPkgEvent does both in one call. Close
 * works on a copy of the list, so events can still be added while it builds the text.
 */
namespace Obrotro.MetaInstaller.Analytics
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Records the installer's analytics events for this session. Events are kept on this machine only:
    /// they are written to "MetaInstallerAnalytics.txt" in the log folder when the session closes.
    /// </summary>
    public class AnalyticsController
    {
        private const string AnalyticsFileName = "MetaInstallerAnalytics.txt";

        /// <summary>
        /// Every access to _events, and every field set on an event after it is created, happens
        /// under this lock.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly List<PkgEvent> _events = new List<PkgEvent>();

        internal AnalyticsController()
        {
            // A new id is made for each controller, so the header that Close writes tells one
            // session from another in the shared file.
            this.SessionId = Guid.NewGuid();
            this.Started = DateTime.UtcNow;
        }

        internal Guid SessionId { get; private set; }

        internal DateTime Started { get; private set; }

        /// <summary>
        /// Gets the events recorded so far.
        /// </summary>
        internal IList<PkgEvent> Events
        {
            get
            {
                lock (this._syncRoot)
                {
                    // Returns a copy, so Close can go through it while other threads add events.
                    return this._events.ToList();
                }
            }
        }

        public PkgEvent NewPkgEvent(string type, string name, string component)
        {
            // The event is listed before any status is set, so an event that is never closed is
            // written by Close with status 0, outcome False and an empty message.
            var ev = new PkgEvent(type, name, component);
            lock (this._syncRoot)
            {
                this._events.Add(ev);
            }

            return ev;
        }

        public void ClosePkgEvent(PkgEvent ev, int status, string message)
        {
            // The outcome is true only when status equals StatusCodes.success (0); status 3, for
            // example, gives false.
            this.ClosePkgEvent(ev, status, message, status == StatusCodes.success);
        }

        public void ClosePkgEvent(PkgEvent ev, int status, string message, bool outcome)
        {
            // A null event is ignored, with no trace.
            if (ev == null)
            {
                return;
            }

            lock (this._syncRoot)
            {
                ev.Status = status;
                ev.Message = message;
                ev.Outcome = outcome;
            }

            // The trace is written after the lock is released.
            Log.TraceMsg("[analytics] {0}/{1}/{2} status={3} outcome={4} {5}", ev.Type, ev.Name, ev.Component, status, outcome, message);
        }

        public void AddPkgEvent(string type, string name, string component, int count, string value, bool outcome)
        {
            var ev = this.NewPkgEvent(type, name, component);
            lock (this._syncRoot)
            {
                ev.Count = count;
            }

            // An outcome of true records status success (0) and false records error (1), with
            // value as the message.
            this.ClosePkgEvent(ev, outcome ? StatusCodes.success : StatusCodes.error, value, outcome);
        }

        internal void Close(string result)
        {
            var text = new StringBuilder();
            // The header line holds the session id, the start and close times in round-trip "o"
            // format, and the result text, all formatted with the invariant culture.
            text.AppendFormat(CultureInfo.InvariantCulture, "session {0} started {1:o} closed {2:o} result {3}", this.SessionId, this.Started, DateTime.UtcNow, result);
            text.AppendLine();
            foreach (var ev in this.Events)
            {
                // Writes one tab-separated line per event, with its fields in a fixed order and
                // the message last; Outcome is written as True or False.
                text.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "{0:o}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                    ev.Started,
                    ev.Type,
                    ev.Name,
                    ev.Component,
                    ev.Status,
                    ev.Count,
                    ev.Outcome,
                    ev.Message);
                text.AppendLine();
            }

            try
            {
                // AppendAllText creates the file when it is missing and appends to it otherwise,
                // so the sessions of several runs build up in one file.
                File.AppendAllText(Path.Combine(Log.DefaultLogPath, AnalyticsFileName), text.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // A failed write is logged instead of thrown, and the closing trace below still
                // runs.
                Log.TraceErr("Could not write the analytics session: {0}", ex.Message);
            }

            Log.TraceMsg("Analytics session {0} closed with result {1}", this.SessionId, result);
        }
    }
}

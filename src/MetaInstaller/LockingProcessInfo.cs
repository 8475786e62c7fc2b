/*
 * A read-only record of one process that holds files the installation must replace, set once by
 * its internal constructor.
 */
namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// A running process that holds files the installation must replace.
    /// </summary>
    public class LockingProcessInfo
    {
        internal LockingProcessInfo(int processId, string windowTitle, string processName, string userName)
        {
            this.ProcessId = processId;
            // Null texts become empty strings, so callers can read all three text properties
            // without null checks.
            this.WindowTitle = windowTitle ?? string.Empty;
            this.ProcessName = processName ?? string.Empty;
            this.UserName = userName ?? string.Empty;
        }

        public int ProcessId { get; private set; }

        public string WindowTitle { get; private set; }

        public string ProcessName { get; private set; }

        public string UserName { get; private set; }
    }
}

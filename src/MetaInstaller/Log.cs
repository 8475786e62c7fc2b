namespace Obrotro.MetaInstaller
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    /// The installer's trace log: one text file per run under %TEMP%\Obrotro\MetaInstaller.
    /// </summary>
    public static class Log
    {
        private const string LogFolderName = "MetaInstaller";
        private const string LogFileName = "MetaInstaller Installation.log";

        private static readonly object SyncRoot = new object();
        private static string _defaultLogPath;

        /// <summary>
        /// Gets the folder the installer writes its logs and reports into (created on first use).
        /// </summary>
        public static string DefaultLogPath
        {
            get
            {
                lock (SyncRoot)
                {
                    if (_defaultLogPath == null)
                    {
                        _defaultLogPath = Path.Combine(Path.GetTempPath(), "Obrotro", LogFolderName);
                        try
                        {
                            Directory.CreateDirectory(_defaultLogPath);
                        }
                        catch (Exception)
                        {
                            // The folder cannot be created; writes will fail silently and the path is still reported.
                        }
                    }

                    return _defaultLogPath;
                }
            }
        }

        /// <summary>
        /// Gets the full path of the installation log file.
        /// </summary>
        public static string DefaultLogFilePath
        {
            get { return Path.Combine(DefaultLogPath, LogFileName); }
        }

        /// <summary>
        /// Gets or sets the last reason recorded for a component that cannot be installed on this machine
        /// (shown by the components page when nothing can be installed).
        /// </summary>
        public static string EventReason { get; set; }

        public static void TraceMsg(string format, params object[] args)
        {
            Write("INFO ", format, args);
        }

        public static void TraceErr(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        public static void TraceException(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            Write("ERROR", "Exception: {0}", new object[] { ex });
        }

        private static string FormatMessage(string format, object[] args)
        {
            if (format == null)
            {
                return string.Empty;
            }

            if (args == null || args.Length == 0)
            {
                return format;
            }

            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(" ", args);
            }
        }

        private static void Write(string level, string format, object[] args)
        {
            var line = string.Format(
                CultureInfo.InvariantCulture,
                "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}{4}",
                DateTime.Now,
                System.Threading.Thread.CurrentThread.ManagedThreadId,
                level,
                FormatMessage(format, args),
                Environment.NewLine);

            lock (SyncRoot)
            {
                try
                {
                    File.AppendAllText(DefaultLogFilePath, line, Encoding.UTF8);
                }
                catch (Exception)
                {
                    // Logging must never break the installer.
                }
            }
        }
    }
}

namespace Obrotro.MetaInstaller.Exceptions
{
    using System;
    using System.IO;

    /// <summary>
    /// A component's installer (or a check made for it) failed.
    /// </summary>
    [Serializable]
    public class ComponentInstallException : Exception
    {
        public ComponentInstallException(string message, string componentPath, string targetInstallPath, int exitCode, string details)
            : base(message)
        {
            this.ComponentPath = componentPath;
            this.TargetInstallPath = targetInstallPath;
            this.ExitCode = exitCode;
            this.Details = details;
            this.ComponentLog = string.IsNullOrEmpty(componentPath)
                ? string.Empty
                : Path.Combine(Log.DefaultLogPath, Path.GetFileNameWithoutExtension(componentPath) + ".log");
        }

        /// <summary>
        /// Gets the package that failed.
        /// </summary>
        public string ComponentPath { get; private set; }

        /// <summary>
        /// Gets the folder the package was installed into.
        /// </summary>
        public string TargetInstallPath { get; private set; }

        /// <summary>
        /// Gets the exit code of the package's installer.
        /// </summary>
        public int ExitCode { get; private set; }

        /// <summary>
        /// Gets the details of the failure.
        /// </summary>
        public string Details { get; private set; }

        /// <summary>
        /// Gets the log written by the package's installer: by default "&lt;package name&gt;.log" in the installer's log folder;
        /// the engine sets it to the log it asked the package to write.
        /// </summary>
        public string ComponentLog { get; internal set; }

        /// <summary>
        /// Gets or sets the reason shown to the user.
        /// </summary>
        public string ComponentFailureReason { get; set; }

        /// <summary>
        /// Gets or sets the link to the knowledge-base article about this failure.
        /// </summary>
        public string ComponentFailureArticleLink { get; set; }
    }
}

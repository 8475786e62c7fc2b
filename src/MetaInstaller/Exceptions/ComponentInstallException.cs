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
            this.ComponentLog = string.IsNullOrEmpty(componentPath)
                ? string.Empty
                : Path.Combine(Log.DefaultLogPath, Path.GetFileNameWithoutExtension(componentPath) + ".log");
        }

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

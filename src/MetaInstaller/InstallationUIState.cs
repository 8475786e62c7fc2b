namespace Obrotro.MetaInstaller
{
    using System;

    /// <summary>
    /// What an install run leaves for the pages that follow it.
    /// </summary>
    public class InstallationUIState
    {
        /// <summary>
        /// Gets or sets the error that stopped the run (a <see cref="Exceptions.ComponentInstallException"/> when a
        /// package failed), or null.
        /// </summary>
        public Exception Error { get; set; }
    }
}

namespace Obrotro.MetaInstaller.Exceptions
{
    using System;

    /// <summary>
    /// An error raised by the installer itself (as opposed to a component's installer).
    /// </summary>
    [Serializable]
    public class MetaInstallerException : Exception
    {
        public MetaInstallerException(string message, bool internalError)
            : base(message)
        {
            this.IsInternalError = internalError;
        }

        public MetaInstallerException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public MetaInstallerException(string message, string errorId)
            : base(message)
        {
            this.ErrorId = errorId;
        }

        /// <summary>
        /// Gets the identifier of the error (e.g. "InvalidPort"), when one was given.
        /// </summary>
        public string ErrorId { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the error is an internal inconsistency of the installer.
        /// </summary>
        public bool IsInternalError { get; private set; }
    }
}

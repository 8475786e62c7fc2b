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
        }

        public MetaInstallerException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public MetaInstallerException(string message, string errorId)
            : base(message)
        {
        }
    }
}

namespace Obrotro.MetaInstaller.Analytics
{
    /// <summary>
    /// Ends the analytics session.
    /// </summary>
    public static class SessionHandle
    {
        /// <summary>
        /// Records the installation's result and writes the session's events to the local analytics file.
        /// </summary>
        public static void Close(InstallResult result)
        {
            Session.Controller.Close(result.ToString());
        }
    }
}

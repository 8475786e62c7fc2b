namespace Obrotro.MetaInstaller.Analytics
{
    /// <summary>
    /// Status codes recorded with closed package events.
    /// </summary>
    public static class StatusCodes
    {
        public const int success = 0;
        public const int error = 1;
        public const int skipBaseInstallFail = 2;
        public const int warnServiceStopped = 3;
    }
}

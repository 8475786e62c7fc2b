namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// The outcome of an install run. <see cref="InstallationManager.DoAction"/> returns Success, RebootRequired
    /// (installed, a restart completes it), Reboot (a restart is under way and must happen before anything else),
    /// Failure or Cancelled; the other values are used by the pages and the start for their own results. Names that
    /// mean the same outcome share its value.
    /// </summary>
    public enum InstallResult
    {
        /// <summary>No run has produced a result yet.</summary>
        Unknown,
        Success,
        InstallSuccessful = Success,
        InstallPartiallySuccessful,
        RebootRequired,
        SuccessRebootRequired = RebootRequired,
        RebootPendingCorruptedImage,
        Reboot,
        Failure,
        Failed = Failure,
        Error,
        RollBackRequired,
        Cancelled,
        UserCancelled = Cancelled
    }
}

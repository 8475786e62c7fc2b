namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// The overall status of a list of items on the progress page.
    /// </summary>
    public enum GroupSummaryStatus
    {
        ActionNotStarted,
        ActionInProgress,
        ActionCompleted,
        /// <summary>
        /// Set when any prerequisite failed, ahead of the completed and in-progress checks.
        /// </summary>
        ActionFailed
    }
}

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// The progress of one prerequisite, component group or post-install task.
    /// </summary>
    public enum ProgressState
    {
        /// <summary>
        /// NotStarted is the first value, so an unassigned field of this type reads as NotStarted.
        /// </summary>
        NotStarted,
        Downloading,
        Installing,
        Installed,
        Initializing,
        Initialized,
        Reconfiguring,
        Reconfigured,
        Removing,
        Removed,
        NonFatalError,
        Failed
    }
}

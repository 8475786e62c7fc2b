namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// The outcome shown on the finished page.
    /// </summary>
    public enum FinishedState
    {
        /// <summary>
        /// Default value, kept until SetCurrentState assigns a recognised outcome.
        /// </summary>
        NotStarted,
        Complete,
        Incomplete,
        Failed,
        Canceled,
        Rebooting
    }
}

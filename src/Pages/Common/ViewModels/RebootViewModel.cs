namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    using Obrotro.MetaInstaller.UI.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;

    /// <summary>
    /// View model for the screen that is displayed immediately before a reboot 
    /// is initiated.
    /// </summary>
    public class RebootViewModel : BaseViewModel
    {
        private string _rebootMessage;

        /// <summary>
        /// Gets or sets the message that tells the user about our need to reboot.
        /// </summary>
        public string RebootMessage
        {
            get { return this._rebootMessage; }
            set { this.OnPropertyChanged(ref this._rebootMessage, value, () => this.RebootMessage); }
        }

        /// <summary>
        /// Initializes a new instance of the RebootViewModel class.
        /// </summary>
        /// <param name="isUpgrading">Whether it's an upgrade versus a fresh install.</param>
        public RebootViewModel(bool isUpgrading)
        {
            // RetryRemoveVDA in the user preferences takes precedence over isUpgrading, so a retry
            // always gets its own message. The field is assigned directly, bypassing the property
            // setter and its OnPropertyChanged call.
            this._rebootMessage = InstallationEnvironment.UserPrefs.RetryRemoveVDA ? PageStrings.InstallPage_Progress_ImmediateRebootNeeded_RetryRemoveVDA : (isUpgrading ? PageStrings.InstallPage_Progress_ImmediateRebootNeeded_Upgrade : PageStrings.InstallPage_Progress_ImmediateRebootNeeded_Install);
        }
    }
}

namespace Obrotro.MetaInstaller.UI.Pages.SPA.ViewModels
{
    using System.Linq;

    using static Obrotro.MetaInstaller.CoreUtilities;
    using static Obrotro.MetaInstaller.InstallationEnvironment;
    using Obrotro.MetaInstaller.SPA.ComponentGroups;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.WizardFramework;
    using Obrotro.MetaInstaller.UI.Pages.Common;


    /// <summary>
    /// Handles the display of SPA Finished view.
    /// </summary>
    public class SPAFinishedPageViewModel : FinishedPageViewModel
    {
        private bool _launchSPAAdminConsole;
        private bool _launchSPAAdminConsoleEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="SPAFinishedPageViewModel"/> class.
        /// </summary>
        /// <param name="mainWindowViewModel">The main window view model.</param>
        /// <param name="dataModel">The data model.</param> 
        public SPAFinishedPageViewModel(MainWindowViewModel mainWindowViewModel, SPADataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {

        }

        /// <summary>
        /// Gets/Sets the enabled state of the launch SPA admin console checkbox.
        /// </summary>
        public bool LaunchSPAAdminConsoleEnabled
        {
            get
            {
                return this._launchSPAAdminConsoleEnabled;
            }

            set
            {
                this.OnPropertyChanged(ref this._launchSPAAdminConsoleEnabled, value, () => this.LaunchSPAAdminConsoleEnabled);
            }
        }

        /// <summary>
        /// Gets/Sets the value of the launch SPA console checkbox.
        /// </summary>
        public bool LaunchSPAAdminConsole
        {
            get
            {
                return this._launchSPAAdminConsole;
            }

            set
            {
                this.OnPropertyChanged(ref this._launchSPAAdminConsole, value, () => this.LaunchSPAAdminConsole);
            }
        }

        /// <summary>
        /// False whenever IsServerCoreAndFeatureSupported is true, so the console checkbox stays
        /// disabled there.
        /// </summary>
        private static bool CanLaunchSPAAdminConsole
        {
            get { return !CoreUtilities.IsServerCoreAndFeatureSupported; }
        }

        /// <summary>
        /// Override to check if our component has installed
        /// </summary>
        /// <returns>The result of the page activation.</returns>
        public override Result PageActivate(WizardOperation action)
        {
            // SingleOrDefault gives null when no SPA broker group exists and throws if there is
            // more than one.
            var componentGroupViewModel = this.ComponentGroups.SingleOrDefault(c => c.ComponentGroup is SPABrokerComponentGroup);
            var result = base.PageActivate(action);

            // The checkbox is enabled only if the broker group reports Installed and the console
            // can be launched.
            this.LaunchSPAAdminConsoleEnabled = IsComponentInstalled(componentGroupViewModel) && CanLaunchSPAAdminConsole;
            // It is ticked by default only when enabled and not upgrading; an upgrade leaves it
            // unticked but still enabled.
            this.LaunchSPAAdminConsole = this.LaunchSPAAdminConsoleEnabled && !InstallationEnvironment.Upgrading;
            return result;
        }

        private static bool IsComponentInstalled(ComponentGroupViewModel componentGroupViewModel)
        {
            // A null group makes the comparison null == Installed, which is false.
            return componentGroupViewModel?.Progress == ProgressState.Installed;
        }

        /// <summary>
        /// Override to open spa admin console.
        /// </summary>
        /// <returns>The validity result of the page.</returns>
        public override Result PageValidate(WizardOperation action)
        {
            // The console is launched on any action except Previous, and only for a fresh install
            // that finished in the Complete state.
            if (action != WizardOperation.Previous)
            {
                if (InstallationEnvironment.InstallationMode == InstallMode.Fresh)
                {
                    if (this.LaunchSPAAdminConsole && this.State == FinishedState.Complete)
                    {
                        try
                        {
                            Log.TraceMsg("Initiating SPA Admin Console.");
                            // The registry value is cast with as, so a non-string value gives a
                            // null path. A failed launch is logged and swallowed, and base
                            // validation still runs.
                            CoreUtilities.RunProcessAsync(RegistryUtilities.GetRegValue("Software\\Obrotro\\Obrotro Access Security\\Admin Service", "LaunchPath") as string, string.Empty, true);
                        }
                        catch
                        {
                            Log.TraceErr("Unable to launch SPA Admin Console, ignoring errors silently.");
                        }
                    }
                }
            }

            return base.PageValidate(action);
        }
    }
}

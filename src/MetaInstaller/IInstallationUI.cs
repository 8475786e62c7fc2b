namespace Obrotro.MetaInstaller
{
    using System;

    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

    /// <summary>
    /// What <see cref="InstallationManager.DoAction"/> reports to while it installs (the progress page):
    /// it sets the current group, component and action, then calls the notification methods.
    /// </summary>
    public interface IInstallationUI
    {
        /// <summary>
        /// Gets or sets the error that stopped the installation.
        /// </summary>
        Exception Error { get; set; }

        /// <summary>
        /// Gets or sets the group being worked on (null while prerequisites are installed).
        /// </summary>
        IInstallableComponentGroup CurrentComponentGroup { get; set; }

        /// <summary>
        /// Gets or sets the component being worked on.
        /// </summary>
        IInstallableComponent CurrentComponent { get; set; }

        /// <summary>
        /// Gets or sets what is done to the current group.
        /// </summary>
        GroupAction CurrentComponentGroupAction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user cancelled; the installation stops before the next component.
        /// </summary>
        bool Canceled { get; set; }

        /// <summary>
        /// Gets or sets the estimated duration of the whole run, in seconds.
        /// </summary>
        double EstimatedTotalTime { get; set; }

        /// <summary>
        /// Gets or sets the text describing the current step.
        /// </summary>
        string CurrentStateDescription { get; set; }

        /// <summary>
        /// Adds the given seconds to the work done.
        /// </summary>
        void RecordComponentStepsDone(double seconds);

        /// <summary>
        /// The current component is about to be installed or removed.
        /// </summary>
        void ActionStarted();

        /// <summary>
        /// The current component has been installed or removed.
        /// </summary>
        void ActionFinished();

        /// <summary>
        /// Every component of the current group is done.
        /// </summary>
        void AllGroupActionsFinished();

        /// <summary>
        /// The current component failed; the installation stops.
        /// </summary>
        void ActionFailed();

        /// <summary>
        /// Every group is done.
        /// </summary>
        void AllActionsFinished();
    }
}

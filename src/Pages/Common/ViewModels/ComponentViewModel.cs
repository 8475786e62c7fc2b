/*
 * Wraps one installable component for display during installation and tracks its progress state.
 * The labels shown for in-progress and finished states depend on whether the component performs a
 * removal. Each change to Progress rebuilds an automation string from the name and state through a
 * registered change handler.
 */
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using System;
using System.Linq.Expressions;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// This viewmodel represents an InstallableComponent. It also holds state regarding the InstallState of the component.
    /// </summary>
    public class ComponentViewModel : BaseViewModel
    {
        private ProgressState _progress;
        /// <summary>
        /// Holds the name and state text, such as "Foo Installed", rebuilt whenever Progress
        /// changes.
        /// </summary>
        private string automationTextWithState;

        public ComponentViewModel(IInstallableComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            // Set the initial progress code:
            Progress = ProgressState.NotStarted;

            // Component must be set before the handler below can run, because the handler reads
            // Name, which reads Component.Name.
            Component = component;

            // The handler is registered after the initial Progress assignment, so that assignment
            // does not run it. AutomationTextWithState is first filled on a later Progress change.
            RegisterOnPropertyChangedHandler(() => Progress,
                () => { AutomationTextWithState = Name + " " + Progress.ToString(); });
        }

        public bool Upgrading
        {
            get
            {
                // Prerequisites never count as upgrading, even when the whole installation is an
                // upgrade.
                return !Component.IsPrerequisite && InstallationEnvironment.Upgrading;
            }
        }

        public string InstallingProgressText
        {
            get
            {
                // Removal components show the generic in-progress text, since "installing" would
                // describe them wrongly.
                if(Component.PerformsRemoval)
                {
                    return Resources.PageStrings.InstallPage_Progress_InProgress;
                }

                return Resources.PageStrings.InstallPage_Progress_Installing;
            }
        }

        public string InstalledText
        {
            get
            {
                // Removal components report completion rather than "installed".
                if (Component.PerformsRemoval)
                {
                    return Resources.PageStrings.InstallPage_Progress_Complete;
                }

                return Resources.PageStrings.InstallPage_Progress_Installed;
            }
        }

        public IInstallableComponent Component { get; private set; }

        public string Name { get { return Component.Name; } }

        public bool IsPrerequisite { get { return Component.IsPrerequisite; } }

        public ProgressState Progress
        {
            get { return _progress; }
            set
            {
                OnPropertyChanged(ref _progress, value, () => Progress);
            }
        }

        public string AutomationTextWithState
        {
            get { return automationTextWithState; }
            set
            {
                OnPropertyChanged(ref automationTextWithState, value, () => AutomationTextWithState);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

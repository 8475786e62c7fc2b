namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using System.Threading;
    using System.Windows.Threading;

    using Obrotro.Console.CommonControls.DialogHost;
    using Obrotro.Console.CommonControls.Services;
    using Obrotro.MetaInstaller.UI.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.WizardFramework;

    using Microsoft.Practices.Unity;

    /// <summary>
    /// Base per-pare ViewModel class for the main progress page that displays beginning and for the duration of installation and uninstallation.
    /// </summary>
    public class ProgressPageViewModel : BasePageViewModel, Obrotro.MetaInstaller.IInstallationUI
    {
        /// <summary>
        /// Gets a reference to the filtered collection of IActionComponents with corresponding prereqsToViewMap. This provides more direct access to it, for quicker look-up during the installation.
        /// </summary>
        protected IDictionary<IInstallableComponent, ComponentViewModel> PrereqsToViewModelMap
        {
            // Null until StartInstallAction builds it on the worker thread.
            get { return this._prereqsToViewMap; }
        }

        /// <summary>
        /// Gets a reference to the filtered collection of IActionComponentGroups with corresponding groupsToViewMap. 
        /// This provides more direct access to it, for quicker look-up during the installation.
        /// </summary>
        protected IDictionary<IInstallableComponentGroup, ComponentGroupViewModel> GroupsToViewModelMap
        {
            // Holds every group from the data model, not only the selected ones.
            get { return this._groupsToViewMap; }
        }

        /// <summary>
        /// Gets or sets the current error.
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// Gets or sets the currently executing ActionComponentGroup during installer progress.
        /// </summary>
        public IInstallableComponentGroup CurrentComponentGroup { get; set; }

        /// <summary>
        /// Gets or sets the currently executing prerequisite or component from the current group during installer progress.
        /// </summary>
        public IInstallableComponent CurrentComponent { get; set; }

        /// <summary>
        /// Gets or sets the currently executing action component group action during installer progress.
        /// </summary>
        public GroupAction CurrentComponentGroupAction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user chose to cancel installation.
        /// </summary>
        public bool Canceled 
        {
            get
            {
                return this.BaseDataModel.Canceled;
            }

            set
            {
                // Canceled lives on BaseDataModel, so this page and the install model share one
                // flag.
                this.OnPropertyChanged(() => this.BaseDataModel.Canceled, value, () => this.Canceled);
            }
        }

        /// <summary>
        /// Notification from model class that an action on an action component group has started.
        /// </summary>
        public void ActionStarted()
        {
            // For Install, CurrentComponent must be non-null because IsPrerequisite is read first.
            // Both maps must already hold the current key, or the indexer throws.
            switch (this.CurrentComponentGroupAction)
            {
                case GroupAction.Install:

                    if (this.CurrentComponent.IsPrerequisite)
                    {
                        this._prereqsToViewMap[this.CurrentComponent].Progress = ProgressState.Installing;
                    }
                    else if (this.CurrentComponentGroup != null)
                    {
                        this._groupsToViewMap[this.CurrentComponentGroup].Progress = ProgressState.Installing;
                    }

                    break;

                case GroupAction.Remove:

                    if (this.CurrentComponentGroup != null)
                    {
                        this._groupsToViewMap[this.CurrentComponentGroup].Progress = ProgressState.Removing;
                    }

                    break;

                case GroupAction.InitServices:
                    if (this.PostInstallTasks != null)
                    {
                        // Only the first post-install task is ever updated by this class.
                        this.PostInstallTasks[0].Progress = ProgressState.Initializing;
                    }

                    break;
            }

            // The summary is recomputed after every start, so it moves to in progress as soon as a
            // prerequisite begins.
            this.CalculatePrerequisitesProgress();
        }

        /// <summary>
        /// Notification from model class that the action on the current component has finished.
        /// </summary>
        public void ActionFinished()
        {
            // A null current component updates nothing, not even the summary.
            if (null != this.CurrentComponent)
            {
                // Only prerequisite installs are marked here. Groups are marked in
                // AllGroupActionsFinished, and prerequisite removal is not shown.
                if (this.CurrentComponent.IsPrerequisite && this.CurrentComponentGroupAction == GroupAction.Install)
                {
                    this._prereqsToViewMap[this.CurrentComponent].Progress = ProgressState.Installed;

                    // Update the the LastFinishAutomationName to the current component name in the list.
                    this.LastFinishedAutomationName = this._prereqsToViewMap[this.CurrentComponent].AutomationTextWithState;
                }

                this.CalculatePrerequisitesProgress();
            }
        }

        /// <summary>
        /// Notification from model class that an action on an action component group has finished. All GroupAction dependent tasks should be implemented at this abstract function.
        /// </summary>
        public virtual void AllGroupActionsFinished()
        {
            if (null == this.CurrentComponentGroup)
            {
                return;
            }

            // InitServices has no case. The post-install task is finished in AllActionsFinished or
            // InstallActionCompleted.
            switch (this.CurrentComponentGroupAction)
            {
                case GroupAction.Install:
                    this._groupsToViewMap[this.CurrentComponentGroup].Progress = ProgressState.Installed;
                    
                    // Update the the LastFinishAutomationName to the current component name in the list.
                    this.LastFinishedAutomationName = this._groupsToViewMap[this.CurrentComponentGroup].AutomationTextWithState;
                    break;
                case GroupAction.Remove:
                    this._groupsToViewMap[this.CurrentComponentGroup].Progress = ProgressState.Removed;

                    // Update the the LastFinishAutomationName to the current component name in the list.
                    this.LastFinishedAutomationName = this._groupsToViewMap[this.CurrentComponentGroup].AutomationTextWithState;
                    break;
            }
        }

        /// <summary>
        /// Notification from model class that an action component group failed.
        /// </summary>
        public void ActionFailed()
        {
            // After a cancel, failures are not shown as failed entries and the close button is
            // left as it was.
            if (this.Canceled)
            {
                return;
            }

            // InitServices is checked first, so CurrentComponent is not read for it.
            if (this.CurrentComponentGroupAction == GroupAction.InitServices)
            {
                this.PostInstallTasks[0].Progress = ProgressState.Failed;

                // Update the the LastFinishAutomationName to the current component name in the list.
                this.LastFinishedAutomationName = this.PostInstallTasks[0].AutomationTextWithState;
            }
            else if (this.CurrentComponent.IsPrerequisite)
            {
                this._prereqsToViewMap[this.CurrentComponent].Progress = ProgressState.Failed;

                // Update the the LastFinishAutomationName to the current component name in the list.
                this.LastFinishedAutomationName = this._prereqsToViewMap[this.CurrentComponent].AutomationTextWithState;
            }
            else
            {
                this._groupsToViewMap[this.CurrentComponentGroup].Progress = ProgressState.Failed;

                // Update the the LastFinishAutomationName to the current component name in the list.
                this.LastFinishedAutomationName = this._groupsToViewMap[this.CurrentComponentGroup].AutomationTextWithState;
            }

            // User may close the Install Wizard by clicking the close button on the upper right corner of the window.
            this.CloseButtonEnabled = true;
        }

        /// <summary>
        /// Notification from model class that all action component groups have finished.
        /// </summary>
        public void AllActionsFinished()
        {
            // In remove mode the post-install task is left untouched.
            if (InstallationEnvironment.InstallationMode != InstallMode.Remove)
            {
                if (this.PostInstallTasks != null && 0 < this.PostInstallTasks.Count)
                {
                    // A nonfatal error still finishes the task but shows a distinct state.
                    switch (InstallationEnvironment.Manager.InstallContext.InstallNonfatalError)
                    {
                        case true:
                            this.PostInstallTasks[0].Progress = ProgressState.NonFatalError;
                            break;
                        default:
                            this.PostInstallTasks[0].Progress = ProgressState.Initialized;
                            break;
                    }

                    // Update the the LastFinishAutomationName to the current component name in the list.
                    this.LastFinishedAutomationName = this.PostInstallTasks[0].AutomationTextWithState;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value for estimated total time, based on the current progression of install.
        /// </summary>
        public double EstimatedTotalTime
        {
            get { return this._estimatedTotalTime; }
            // The setter recomputes the progress text immediately.
            set { this._estimatedTotalTime = value; this.UpdateProgressString(); }
        }

        /// <summary>
        /// Gets or sets the estimated elapsed time, based on the current progression of install.
        /// </summary>
        public double EstimatedElapsedTime { get; set; }

        /// <summary>
        /// Increments the elapsed time estimate by the given amount, then updates the progress text.
        /// </summary>
        /// <param name="seconds">The amount (in seconds) to record.</param>
        public void RecordComponentStepsDone(double seconds)
        {
            // Elapsed time counts estimated seconds of completed steps, not wall-clock time.
            this.EstimatedElapsedTime += seconds;
            this.UpdateProgressString();
        }

        private void UpdateProgressString()
        {
            // While not really dependent on the current overall progress, this is a good 
            // way to regularly update the time displayed since the UI uses a timer to update
            // itself periodically (just like this function-call driven).

            // Note: at present, worst case is when on "old" hardware it takes minutes 
            // longer to install than it does for subsequent execution, e.g. when files 
            // have been "hot-swapped" etc. So here we adjust our "self-corrective" rate 
            // multiplier to factor-in an acceleration of 20% as no useful data is available 
            // until multiple datum have been computed and logged.

            var seconds = (DateTime.Now - _installStartTime).TotalSeconds;
            // The rate is wall seconds per estimated second. Until a step is recorded it is fixed
            // at 1.25 and the wall clock is ignored, which also covers calls before
            // _installStartTime is set. Example: 300 wall seconds for 200 estimated gives a rate
            // of 1.5. With a total of 1000 the remaining time is (1000 - 200) * 1.5 = 1200 s.
            var rate = this.EstimatedElapsedTime == 0 ? 1.25 : seconds / this.EstimatedElapsedTime;
            var remainingSeconds = (this.EstimatedTotalTime - this.EstimatedElapsedTime) * rate;

            // Above 120 s the minutes are truncated: 1200 s shows 20 and 179 s shows 2. From 61 to
            // 120 s it shows about one minute. Anything else, including a negative value when
            // running over the estimate, shows less than a minute.
            if (remainingSeconds > 120)
            {
                this.Progress = string.Format(CultureInfo.InvariantCulture, PageStrings.InstallPage_Progress_AboutMinutesRemaining, (int)(remainingSeconds / 60));
            }
            else if (remainingSeconds > 60)
            {
                this.Progress = PageStrings.InstallPage_Progress_AboutOneMinuteRemaining;
            }
            else
            {
                this.Progress = PageStrings.InstallPage_Progress_LessThanOneMinute;
            }
        }

        /// <summary>
        /// Gets or sets the collection of prerequisites reported by the ComponentManager.
        /// </summary>
        public ReadOnlyObservableCollection<ComponentViewModel> Prerequisites { get; private set; }

        /// <summary>
        /// Gets the collection of ActionComponentGroups.
        /// </summary>
        public ReadOnlyObservableCollection<ComponentGroupViewModel> ComponentGroups { get; private set; }

        /// <summary>
        /// Gets or sets the summary status of all prerequisites.
        /// </summary>
        public GroupSummaryStatus PrerequisitesSummaryStatus 
        { 
            get 
            { 
                return this._prerequisitesSummaryStatus; 
            } 
            
            set 
            {
                this.OnPropertyChanged(ref this._prerequisitesSummaryStatus, value, () => this.PrerequisitesSummaryStatus);
            } 
        }

        private void CalculatePrerequisitesProgress()
        {
            GroupSummaryStatus summaryStatus;
            // Order matters. An empty list counts as not started, and any failure outranks
            // completed or in progress. A mix with no active or failed entry, such as some
            // installed and some not started, keeps the previous status.
            if (this.Prerequisites.All(x => x.Progress == ProgressState.NotStarted))
            {
                summaryStatus = GroupSummaryStatus.ActionNotStarted;
            }
            else if (this.Prerequisites.Any(x => x.Progress == ProgressState.Failed))
            {
                summaryStatus = GroupSummaryStatus.ActionFailed;
            }
            else if (this.Prerequisites.All(x => x.Progress == ProgressState.Installed || x.Progress == ProgressState.Initialized || x.Progress == ProgressState.Reconfigured || x.Progress == ProgressState.Removed))
            {
                summaryStatus = GroupSummaryStatus.ActionCompleted;
            }
            else if (this.Prerequisites.Any(x => x.Progress == ProgressState.Downloading || x.Progress == ProgressState.Initializing || x.Progress == ProgressState.Installing || x.Progress == ProgressState.Reconfiguring || x.Progress == ProgressState.Removing))
            {
                summaryStatus = GroupSummaryStatus.ActionInProgress;
            }
            else
            {
                summaryStatus = this.PrerequisitesSummaryStatus;
            }

            this.PrerequisitesSummaryStatus = summaryStatus;
        }

        /// <summary>
        /// Base ViewModel for the progress page that shows installation and uninstallation progress.
        /// </summary>
        /// <param name="mainWindowViewModel">The main window's viewmodel.</param>
        /// <param name="model">The data model.</param>
        /// <param name="pages">The collection of read-only wizard pages.</param>
        /// <param name="doInstall">Function delegate to call to actually install or uninstall.</param>
        public ProgressPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel model, ReadOnlyCollection<WizardPage> pages, DoInstall doInstall)
            : base(mainWindowViewModel, model)
        {
            if (doInstall == null)
            {
                throw new ArgumentNullException("doInstall");
            }

            if (pages == null)
            {
                throw new ArgumentNullException("pages");
            }

            this._doInstall    = doInstall;
            this._pages = pages;

            
            // Remove mode lists the groups in reverse. That list is a snapshot, whereas the other
            // modes wrap the live data model collection and see later changes.
            if (InstallMode.Remove == InstallationEnvironment.InstallationMode)
            {
                ObservableCollection<ComponentGroupViewModel> list = new ObservableCollection<ComponentGroupViewModel>();
                foreach (ComponentGroupViewModel group in this.BaseDataModel.ComponentGroups.Reverse())
                {
                    list.Add(group);
                }

                this.ComponentGroups = new ReadOnlyObservableCollection<ComponentGroupViewModel>(list);

            }
            else
            {
                this.ComponentGroups = new ReadOnlyObservableCollection<ComponentGroupViewModel>(this.BaseDataModel.ComponentGroups);
            }

            // Starts empty and is filled in PageActivate; binding sees entries as they are added.
            this._writablePrerequisites = new ObservableCollection<ComponentViewModel>();
            this.Prerequisites = new ReadOnlyObservableCollection<ComponentViewModel>(this._writablePrerequisites);

            this.PrerequisitesSummaryStatus = GroupSummaryStatus.ActionNotStarted;

            // Index 0 is the only post-install task this class reads or writes.
            this.PostInstallTasks = this.BaseDataModel.ReadOnlyPostInstallTasks;
            
            this.NextButtonEnabled = false;
            this.BackButtonEnabled = false;
            this.CancelButtonEnabled = false;

            // Upgrades hide the navigation buttons entirely rather than only disabling them.
            if (this.Upgrading)
            {
                this.CancelVisible = false;
                this.NextVisible = false;
                this.BackVisible = false;
            }

            // Set page title and bottom right button text based on install state.
            switch (InstallationEnvironment.InstallationMode)
            {
                case InstallMode.Install:
                    this.PageTitle = this.Upgrading ? PageStrings.InstallPage_Progress_PageTitle_Upgrading : PageStrings.InstallPage_Progress_PageTitle_Installing;
                    this.NavigationTitle = this.Upgrading ? PageStrings.InstallPage_Progress_Upgrade_NavigationTitle : PageStrings.InstallPage_Progress_Install_NavigationTitle;
                    this.NextText   = this.Upgrading ? PageStrings.InstallPage_Progress_Upgrade_ButtonText : PageStrings.InstallPage_Progress_Install_ButtonText;
                    break;
                case InstallMode.Reconfigure:
                    this.PageTitle = PageStrings.InstallPage_Progress_PageTitle_Reconfiguring;
                    this.NavigationTitle = PageStrings.InstallPage_Progress_Reconfigure_NavigationTitle;
                    this.NextText   = PageStrings.InstallPage_Progress_Reconfigure_ButtonText;
                    break;
                case InstallMode.Remove:
                    this.PageTitle = PageStrings.InstallPage_Progress_PageTitle_Removing;
                    this.NavigationTitle = PageStrings.InstallPage_Progress_Remove_NavigationTitle;
                    this.NextText   = PageStrings.InstallPage_Progress_Remove_ButtonText;
                    break;
            }

            // The ComponentManager will be persistent, but this ViewModel isn't. Re-set the IInstallationUI explicitly here (also done in DefaultSetup.CreateManager(), but
            // good to have it here also as the ViewModel will be constructing a new PageGroup to construct a new ComponentManager, either during initial installation, or
            // later if the user selects a reconfigure from the second pass post-install UI.
            if (null != InstallationEnvironment.Manager)
            {
                // The manager outlives this view model, so its UI callbacks are pointed at this
                // instance again.
                InstallationEnvironment.Manager.UI = this;
            }
        }

        /// <summary>
        /// Gets or sets the delegate responsible for executing InstallationManager in a generic way, for models to hide details, but allow UI to use the component
        /// installer, to watch updates, and ask for cancellation.
        /// </summary>
        protected DoInstall DoInstall { get { return this._doInstall; } }

        /// <summary>
        /// Gets the collection of post-install tasks provided by the data model.
        /// </summary>
        public ReadOnlyObservableCollection<ComponentGroupViewModel> PostInstallTasks { get; private set; }

        /// <summary>
        /// Gets the current install mode so the XAML can adapt accordingly. We don't use the two-way binding and full ViewModel notification here, as that overwrites what is
        /// on the BasePageViewModal (though it has three separate bools to check, and could be changed...)
        /// </summary>
        public static InstallMode InstallMode { get { return InstallationEnvironment.InstallationMode; } }

        /// <summary>
        /// Gets or sets the name of the last finished action component automation.
        /// </summary>
        public string LastFinishedAutomationName
        {
            get { return this._lastFinishedAutomationName; }

            set
            {
                this.OnPropertyChanged(ref this._lastFinishedAutomationName, value, () => this.LastFinishedAutomationName);
            }
        }
        
        /// <summary>
        /// Gets or sets the text for the overall total estimated progress of installation.
        /// </summary>
        public string Progress
        {
            get { return this._progress; }

            set
            {
                this.OnPropertyChanged(ref this._progress, value, () => this.Progress);
            }
        }

        /// <summary>
        /// Gets or sets the language string that describes the current actions being executed by MetaInstaller.
        /// </summary>
        public string CurrentStateDescription
        {
            get { return this._currentStateDescription; }

            set
            {
                this.OnPropertyChanged(ref this._currentStateDescription, value, () => this.CurrentStateDescription);
            }
        }

        /// <summary>
        /// Gets or sets the final result of the install run that the theads, classes, and methods can compare/share to agree on overall error/cancel/success.
        /// </summary>
        protected InstallResult Result 
        {
            get
            {
                return this.BaseDataModel.Result;
            }

            set
            {
                this.BaseDataModel.Result = value;
            }
        }

        /// <summary>
        /// Called when progress page is activated.
        /// </summary>
        /// <param name="action">The operation requested of this page.</param>
        /// <returns>Result.Success or Result.Failure, indicating whether the operation succeeded.</returns>
        public override Result PageActivate(WizardOperation action)
        {
            this.BackButtonEnabled = false;
            this.NextButtonEnabled = false;

            if (this.Upgrading)
            {
                this.CancelVisible = false;
                this.NextVisible = false;
                this.BackVisible = false;
            }

            // On second pass the user may have checked/un-checked some of the prereqs or install
            // components, so adjust what we install accordingly. Additionally, increment resume
            // attempts so if we reboot or crash, we can decide whether to resume the install or move
            // onto another run.
            if (InstallationEnvironment.UserPrefs.InstallationResuming)
            {
                // First() throws when no WizardState is stored, so a resume needs one saved by an
                // earlier activation.
                var resumeState = (from object metadata in InstallationEnvironment.UserPrefs.Metadata
                                   where metadata is WizardState
                                   select metadata as WizardState).First();

                // Where we left-off on pages here is done in the Obrotro.MetaInstaller.WizardFramework.SequencerImpl
                // using a key/cookie back the "page", the actual index isn't used here.

                // If uninstalling, or second pass post-install, make sure to add in the
                // already install prereq that is being removed/reconfigured (one that 
                // normally wouldn't show up in either)
                foreach (string prereq in resumeState.Prerequisites)
                {
                    // Stored names are assembly-qualified, as written further below, and an
                    // unresolvable name throws.
                    var prereqType    = Type.GetType(prereq, true);
                    var prereqFound   = InstallationEnvironment.Manager.GetComponent(prereqType);
                    var prereqMissing = true;

                    foreach (ComponentViewModel missing in this.BaseDataModel.Prerequisites)
                    {
                        if (missing.Component == prereqFound)
                        {
                            prereqMissing = false;
                            break;
                        }
                    }

                    // A resumed prerequisite missing from the current model is added already in
                    // the final state for the mode.
                    if (prereqMissing)
                    {
                        var tempPrereq = new ComponentViewModel(prereqFound);
                        switch (InstallationEnvironment.InstallationMode)
                        {
                            case InstallMode.Install:
                                tempPrereq.Progress = ProgressState.Installed;
                                break;
                            case InstallMode.Remove:
                                tempPrereq.Progress = ProgressState.Removed;
                                break;
                            case InstallMode.Reconfigure:
                                tempPrereq.Progress = ProgressState.Reconfigured;
                                break;
                            default:
                                break;
                        }

                        // These entries come before the current prerequisites in the displayed
                        // list.
                        this._writablePrerequisites.Add(tempPrereq);
                    }
                }
            }

            // adding to this._writablePrerequisites will expose the prereq list to our UI via binding
            foreach (ComponentViewModel prereqModel in this.BaseDataModel.Prerequisites)
            {
                this._writablePrerequisites.Add(prereqModel);
            }

            // A deferred query. It is materialized by ToArray at RunWorkerAsync, so it captures
            // the selection at activation time.
            IEnumerable<IInstallableComponentGroup> displayableComponentGroups =

                    from groupsViews in this.BaseDataModel.ComponentGroups
                    where groupsViews.IsSelected == true
                    select groupsViews.ComponentGroup;

            // prepare a stored data for model built structures (for propagating to Web and remote UI and next install passes
            WizardState feedback = new WizardState();

            // Store pages, disabled and enabled - this impacts sequence collection used by framework in navigation
            foreach (var page in this._pages)
            {
                // Only enabled pages are recorded, which shapes the sequence used for navigation
                // on the next pass.
                if (page.Enabled)
                {
                    feedback.Pages.Add(page.GetType().AssemblyQualifiedName);
                }
            }

            // Store the prerequisites, all that are left (user may have removed from prereq page)
            foreach (var prereq in this.Prerequisites)
            {
                // Includes the resumed prerequisites added above.
                feedback.Prerequisites.Add(prereq.Component.GetType().AssemblyQualifiedName);
            }

            // save feedback to Installer framework for fodder for the next round and prepopulating remote/web UI
            InstallationEnvironment.UserPrefs.Metadata.Add(feedback);

            // Disposing the BackgroundWorker does not stop it. DoWork keeps running and
            // RunWorkerCompleted is still raised.
            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += StartInstallAction;
                worker.RunWorkerCompleted += InstallActionCompleted;

                // wish there was more type-safety here, but BackgroundWorker track is a trial also
                worker.RunWorkerAsync(displayableComponentGroups.ToArray());
            }

            return base.PageActivate(action);
        }

        private void StartInstallAction(object sender, DoWorkEventArgs e)
        {
            // Built on the worker thread before the install starts, because the progress callbacks
            // index into both maps.
            this._prereqsToViewMap = new Dictionary<IInstallableComponent, ComponentViewModel>();
            this._groupsToViewMap = new Dictionary<IInstallableComponentGroup, ComponentGroupViewModel>();

            foreach (var group in this.BaseDataModel.ComponentGroups)
            {
                this._groupsToViewMap[group.ComponentGroup] = group;
            }

            foreach (var prereq in this.BaseDataModel.Prerequisites)
            {
                this._prereqsToViewMap[prereq.Component] = prereq;
            }

            // Install sub-classing of the IUI to allow us to be notified of certain events in the ComponentManager.
            InstallationEnvironment.Manager.UI = this;

            // The argument is the array from ToArray; arrays implement ICollection<T>.
            var assignedComponentGroups = (ICollection<IInstallableComponentGroup>)e.Argument;

            // Raised on the worker thread, so handlers that touch the UI must marshal to it.
            if (this.InstallActionStarted != null)
            {
                this.InstallActionStarted(this, new EventArgs());
            }

            try
            {
                // Set immediately before the install, so time estimates measure from here.
                this._installStartTime = DateTime.Now;
                this.Result = this._doInstall(assignedComponentGroups);

                this.CancelButtonEnabled = false;

                // The reboot prompt appears only when RebootLevel is above RequireReboot. Lower
                // levels return the Reboot result without prompting.
                if (InstallResult.Reboot == this.Result && InstallationEnvironment.Manager.InstallContext.RebootLevel > RebootBehavior.RequireReboot)
                {
                    this.PromptForRebootAction();
                }
            }
            catch (Exception ex)
            {
                // record that an exception was thrown and throw the specific exception  
                this.Result = InstallResult.Error;
                // Exceptions become an Error result. Execution still falls through to the cancel
                // handling and DeploymentCode below.
                Log.TraceErr("Exception thrown during installation. Notifying GUI to abort. Exception: {0}", ex.ToString());
            }

            if (this.Canceled)
            {
                // CancelAction is empty in this class. It runs on the worker thread after the
                // install returns.
                this.CancelAction(assignedComponentGroups);
            }

            // Store the result for the LauncherApp wrapper utility's friendly result-string for end-users and logs
            // Store the result for the respective parent's LauncherApp utility.
            InstallationEnvironment.DeploymentCode = this.Result;

            // This is a debug statement when Console lacked file tracing, but also logs locally to 01-Info.log
            Log.TraceMsg("InstallationManager returned {0}", this.Result);
        }

        private void InstallActionCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the thread whose synchronization context was current at RunWorkerAsync. A
            // post-install task still initializing is marked initialized here.
            if (this.PostInstallTasks != null && 0 < this.PostInstallTasks.Count())
            {
                // Final task to wait out various threads in MetaInstaller to complete, but is not really a page-specific automation step.
                if (ProgressState.Initializing == this.PostInstallTasks[0].Progress)
                {
                    this.PostInstallTasks[0].Progress = ProgressState.Initialized;

                    // Update the the LastFinishAutomationName to the current component name in the list.
                    this.LastFinishedAutomationName = this.PostInstallTasks[0].AutomationTextWithState;
                }
            }

            // move on to wrap-up pages after install()/uninstall is done (and any errors handled)
            this.JumpToNextPage();
        }

        private void PromptForRebootAction()
        {
            // Added for XD7.18 CFS integration. If not provisioned and no joy on disable feature 'Reboot' button.
            if (!InstallationEnvironment.UserPrefs.NoReboot)
            {
                // Get operations host
                IDialogHost dialogHost = InstallationEnvironment.Container.Resolve<IDialogHost>();

                // Get a simple message dialog from the container
                IMessageDialog messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();

                // Show the message
                messageDialog.ShowMessage(dialogHost, new RebootViewModel(this.Upgrading));

                try
                {
                    CoreUtilities.Reboot(this.Result);
                }
                catch (Exception e)
                {
                    Log.TraceErr("Failed to initiate a restart, exception: {0}", e.Message);
                    // If the restart cannot be started, the run continues to the cancel check and
                    // completion as usual.
                    return;
                }

                // Sleep this thread until the reboot actually occurs, so there is no chance
                // for back or next buttons to appear to be enabled to user or msiexec to continue.
                // Issue:BuildSystem~359546. Fixed BuildSystem~360336 by making Thread.Sleep as indefinite.
                // The prior value of TimeSpan.FromMinutes(1) was making Thread.Sleep return within total 3 
                // minutes and instead we should wait for the reboot to happen.
                Thread.Sleep(int.MaxValue);
            }
            else
            {
                Log.TraceMsg("Installation stopped because a reboot is needed and the NOREBOOT flag was specified.");
                this.Canceled = true;      
            }
        }

        private readonly DoInstall _doInstall;

        private IDictionary<IInstallableComponent, ComponentViewModel> _prereqsToViewMap;
        private IDictionary<IInstallableComponentGroup, ComponentGroupViewModel> _groupsToViewMap;

        private double _estimatedTotalTime;
        private string _progress;
        private string _currentStateDescription;
        private GroupSummaryStatus _prerequisitesSummaryStatus;

        private readonly ReadOnlyCollection<WizardPage> _pages;
        private readonly ObservableCollection<ComponentViewModel> _writablePrerequisites;
        private DateTime _installStartTime;

        private string _lastFinishedAutomationName;

        /// <summary>
        /// MainWindowViewModel calls this on the second background thread to give any models or their view
        /// models which need to do processing or cleanup (populating collections, network access, subscription
        /// to more specialized install-tracking components, etc.) a change to run that code on a worker thread,
        /// not the UI thread.
        /// </summary>
        public override void BackgroundThread()
        {
            // The value is discarded; only the getter's side effects matter, and they run on this
            // background thread.
            _ = this.BaseDataModel.Prerequisites;
        }

        /// <summary>
        /// Cancel the installer operation.
        /// </summary>
        /// <param name="componentGroups">Collection of assigned component groups to select.</param>
        public virtual void CancelAction(ICollection<IInstallableComponentGroup> componentGroups)
        {
        }

        /// <summary>
        /// Event is fired just before installer operation starts
        /// </summary>
        public event EventHandler InstallActionStarted;
    }
}

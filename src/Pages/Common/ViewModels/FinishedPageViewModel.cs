/*
 * Builds the closing page of the wizard, which sums up how the run ended. On each activation it
 * closes the session with the data model's result and rebuilds the prerequisite list. It turns the
 * result into a FinishedState, and that state decides whether a reboot is queued, the log is
 * marked to open, or the error dialog is shown right away. It then sets the per-section failure
 * flags and the screen-reader names, and raises OnPageActivate. PageValidate later acts on the
 * Reboot and OpenLog flags that activation chose, so activation must run first.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller.Analytics;
using Obrotro.MetaInstaller.Exceptions;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Common.Converters;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.Vda.ComponentGroups;
using Obrotro.MetaInstaller.WizardFramework;
using Microsoft.Practices.Unity;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public class FinishedPageViewModel : BasePageViewModel
    {
        private bool _reboot;
        private bool _openLog;
        private InstallResult _result;
        private FinishedState _state;
        private InstallMode _installMode;
        /// <summary>
        /// Backing list behind the read-only Prerequisites view, so only this class edits it; it is
        /// cleared and refilled on every activation.
        /// </summary>
        private readonly ObservableCollection<ComponentViewModel> _writablePrerequisites;
        private string _prerequisitesAutomationName;
        private string _componentGroupsAutomationName;
        private string _postInstallAutomationName;
        private bool _prerequisitesFailed;
        private bool _compGroupsFailed;
        private bool _postInstallFailed;


        /// <summary>
        /// Initializes a new instance of the <see cref="FinishedPageViewModel" /> class.
        /// </summary>
        public FinishedPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel model)
            : base(mainWindowViewModel, model)
        {
            _writablePrerequisites = new ObservableCollection<ComponentViewModel>();
            // Wraps the writable list, so items added in PageActivate show through this read-only
            // view.
            Prerequisites = new ReadOnlyObservableCollection<ComponentViewModel>(_writablePrerequisites);
            ComponentGroups = new ReadOnlyObservableCollection<ComponentGroupViewModel>(
                BaseDataModel.ComponentGroups);
            // The predicate always returns true, so the command can always run.
            LearnMoreCommand = new SimpleParameterCommand(LearnMoreOptimizerExecute, o => true);
            PostInstallTasks = BaseDataModel.ReadOnlyPostInstallTasks;
            // On the finished page only Close stays usable; Back, Next and Cancel are disabled and
            // Back is hidden.
            CancelButtonEnabled = false;
            BackButtonEnabled = false;
            BackVisible = false;
            NextButtonEnabled = false;
            CloseButtonEnabled = true;
            // New and Upgrade share the install title, and Remove and Rollback share the remove
            // title; any other mode leaves PageTitle as the base class set it.
            switch (InstallationEnvironment.InstallationMode)
            {
                case InstallMode.New:
                case InstallMode.Upgrade:
                    PageTitle = PageStrings.InstallPage_FinishedInstall_PageTitle;
                    break;
                case InstallMode.Modify:
                    PageTitle = PageStrings.InstallPage_FinishedReconfigure_PageTitle;
                    break;
                case InstallMode.Remove:
                case InstallMode.Rollback:
                    PageTitle = PageStrings.InstallPage_FinishedRemove_PageTitle;
                    break;
            }

            NavigationTitle = PageStrings.InstallPage_Finished_NavigationTitle;

            // The command always uses the failed title, while activation can show the canceled
            // title for a canceled run.
            WhyFailedCommand = new SimpleParameterCommand(o => WhyFailedCommandExecute(PageStrings.ExceptionPage_Title_Failed));
        }

        public ReadOnlyObservableCollection<ComponentViewModel> Prerequisites { get; private set; }

        public ReadOnlyObservableCollection<ComponentGroupViewModel> ComponentGroups { get; private set; }

        public FinishedState State
        {
            get { return _state; }
            set
            {
                OnPropertyChanged(ref _state, value, () => State);
            }
        }

        /// <summary>
        /// Not cached: each read asks CoreUtilities again.
        /// </summary>
        public static bool CanRollback
        {
            get
            {
                return CoreUtilities.CanRollback();
            }
        }

        public ReadOnlyObservableCollection<ComponentGroupViewModel> PostInstallTasks { get; private set; }

        public bool Reboot
        {
            get { return _reboot; }
            set
            {
                OnPropertyChanged(ref _reboot, value, () => Reboot);
            }
        }

        public bool OpenLog
        {
            get { return _openLog; }
            set
            {
                OnPropertyChanged(ref _openLog, value, () => OpenLog);
            }
        }

        public InstallResult Result
        {
            get { return _result; }
            set
            {
                OnPropertyChanged(ref _result, value, () => Result);
            }
        }

        public InstallMode InstallMode
        {
            get { return _installMode; }
            set
            {
                OnPropertyChanged(ref _installMode, value, () => InstallMode);
            }
        }

        public string PrerequisitesAutomationName
        {
            get { return _prerequisitesAutomationName; }
            set
            {
                OnPropertyChanged(ref _prerequisitesAutomationName, value, () => PrerequisitesAutomationName);
            }
        }

        public string ComponentGroupsAutomationName
        {
            get { return _componentGroupsAutomationName; }
            set
            {
                OnPropertyChanged(ref _componentGroupsAutomationName, value, () => ComponentGroupsAutomationName);
            }
        }

        public string PostInstallAutomationName
        {
            get { return _postInstallAutomationName; }
            set
            {
                OnPropertyChanged(ref _postInstallAutomationName, value, () => PostInstallAutomationName);
            }
        }

        public bool PrerequisitesFailed
        {
            get { return _prerequisitesFailed; }
            set
            {
                OnPropertyChanged(ref _prerequisitesFailed, value, () => PrerequisitesFailed);
            }
        }

        public bool CompoGroupsFailed
        {
            get { return _compGroupsFailed; }
            set
            {
                OnPropertyChanged(ref _compGroupsFailed, value, () => CompoGroupsFailed);
            }
        }

        public bool PostInstallFailed
        {
            get { return _postInstallFailed; }
            set
            {
                OnPropertyChanged(ref _postInstallFailed, value, () => PostInstallFailed);
            }
        }

        /// <summary>
        /// True only when the user preferences mark a virtual machine and this is the VDA
        /// meta-installer.
        /// </summary>
        public static bool VdaMIOnVirtualMachine => InstallationEnvironment.UserPrefs.IsVirtualMachine && CoreUtilities.IsVdaMetaInstaller;

        public ICommand LearnMoreCommand { get; }

        internal delegate void PageActivateDelegate();

        /// <summary>
        /// Raised near the end of PageActivate, after every state and flag is set, so handlers see
        /// final values.
        /// </summary>
        internal event PageActivateDelegate OnPageActivate;

        /// <inheritdoc />
        public override Result PageActivate(WizardOperation action)
        {
            // The session is closed with the data model's result before the page reads that
            // result.
            SessionHandle.Close(BaseDataModel.Result);

            BackVisible = false;
            // Cleared first so that activating the page more than once does not duplicate entries.
            _writablePrerequisites.Clear();

            if (InstallationEnvironment.UserPrefs.InstallationResuming)
            {
                // Prerequisites finished in an earlier run come from the first WizardState in the
                // saved metadata; First throws if no such entry exists.
                var prereqNames = ((WizardState)InstallationEnvironment.UserPrefs.Metadata.Where(metadata => metadata is WizardState).First()).Prerequisites;
                foreach (var name in prereqNames)
                {
                    // Type.GetType with true throws if a saved type name can no longer be
                    // resolved.
                    var prereq = InstallationEnvironment.Manager.GetComponent(Type.GetType(name, true));
                    // Skips prerequisites the data model already lists, because those are appended
                    // by the loop below.
                    var prereqListed = BaseDataModel.Prerequisites.Any(x => x.Component == prereq);
                    if (!prereqListed)
                    {
                        var item = new ComponentViewModel(prereq);
                        // Upgrade and Rollback are not handled here, so those items keep whatever
                        // progress ComponentViewModel starts with.
                        switch (InstallationEnvironment.InstallationMode)
                        {
                            case InstallMode.New:
                                item.Progress = ProgressState.Installed;
                                break;
                            case InstallMode.Remove:
                                item.Progress = ProgressState.Removed;
                                break;
                            case InstallMode.Modify:
                                item.Progress = ProgressState.Reconfigured;
                                break;
                        }
                        _writablePrerequisites.Add(item);
                    }

                }
            }

            // The data model's prerequisites come after the ones restored from the earlier run.
            foreach (var prereq in BaseDataModel.Prerequisites)
            {
                _writablePrerequisites.Add(prereq);
            }

            Result = BaseDataModel.Result;
            InstallMode = InstallationEnvironment.InstallationMode;

            if (CoreUtilities.IsVdaMetaInstaller)
            {
                // Only for the VDA meta-installer, and only when the result is a failure code and
                // rollback is possible, the close button is relabelled with the restore text.
                if (CoreUtilities.IsFailedCode(Result) && CoreUtilities.CanRollback())
                {
                    CloseText = WizardFramework.Properties.Resources.DefaultRestore;
                }
            }
            
            // SetCurrentState switches on Result, so it has to run after Result is assigned above.
            SetCurrentState();

            // Incomplete queues a reboot only for RebootRequired, while Complete also queues one
            // for RebootPendingCorruptedImage. Canceled and Failed open the error dialog
            // immediately only when the error's exact runtime type is ComponentInstallException,
            // since GetType equality does not match subclasses. Rebooting does nothing here.
            switch (State)
            {
                case FinishedState.Incomplete:
                    if (Result == InstallResult.RebootRequired)
                    {
                        Reboot = true;
                    }
                    break;
                case FinishedState.Complete:
                    if (Result == InstallResult.RebootRequired || Result == InstallResult.RebootPendingCorruptedImage)
                    {
                        Reboot = true;
                    }
                    break;
                case FinishedState.Canceled:
                    if (InstallationEnvironment.Manager.InstallContext.UI.Error.GetType() == typeof(ComponentInstallException))
                    {
                        WhyFailedCommandExecute(PageStrings.ExceptionPage_Title_Canceled);
                    }
                    break;
                case FinishedState.Failed:
                    if (InstallationEnvironment.Manager.InstallContext.UI.Error.GetType() == typeof(ComponentInstallException))
                    {
                        WhyFailedCommandExecute(PageStrings.ExceptionPage_Title_Failed);
                    }
                    // A failed run always marks the log to be opened when the page is validated.
                    OpenLog = true;
                    break;
            }

            // Each flag is true when at least one item in its section ended in the Failed state.
            PrerequisitesFailed = Prerequisites.Any(x => x.Progress == ProgressState.Failed);
            CompoGroupsFailed = ComponentGroups.Any(x => x.Progress == ProgressState.Failed);
            PostInstallFailed = PostInstallTasks.Any(x => x.Progress == ProgressState.Failed);

            // Runs after the failure flags, when every item's progress is final.
            UpdateAutomationNamesForCollections();

            if (OnPageActivate != null)
            {
                OnPageActivate();
            }

            return base.PageActivate(action);
        }

        private void LearnMoreOptimizerExecute(object obj)
        {
            CoreUtilities.OpenUrl(PageStrings.FinishedPage_LearnMoreOptimizer_Url);
        }

        /// <summary>
        /// For each section this builds one screen-reader string: the section header followed by
        /// each item's name and progress, all joined by spaces. For two prerequisites A Installed
        /// and B Failed, the text is the header, then "A Installed B Failed", before cleaning. An
        /// empty section leaves its name unchanged.
        /// </summary>
        private void UpdateAutomationNamesForCollections()
        {
            if (Prerequisites.Any())
            {
                var prereqList = Prerequisites.Select(x => x.Name + " " + x.Progress.ToString()).ToList();
                if (prereqList != null && prereqList.Any())
                {
                    // Aggregate without a seed is used only after the list was checked to be
                    // non-empty.
                    var autoStr = prereqList.Aggregate((autoName, next) => autoName + " " + next);
                    var str = string.Format(CultureInfo.CurrentCulture, "{0} {1}",
                        PageStrings.InstallPage_Header_Prerequisites, autoStr);
                    PrerequisitesAutomationName = ScreenReaderTextConverter.GetCleanText(str);
                }
            }

            if (ComponentGroups.Any())
            {
                // Only selected component groups are described; if none is selected,
                // ComponentGroupsAutomationName keeps its previous value.
                var compList = ComponentGroups.Where(x => x.IsSelected).Select(x => x.Name + " " + x.Progress.ToString()).ToList();
                if (compList != null && compList.Any())
                {
                    var autoStr = compList.Aggregate((autoName, next) => autoName + " " + next);
                    var str = string.Format(CultureInfo.CurrentCulture, "{0} {1}", PageStrings.InstallPage_Header_Components, autoStr);
                    ComponentGroupsAutomationName = ScreenReaderTextConverter.GetCleanText(str);
                }
            }

            if (PostInstallTasks.Any())
            {
                var compList = PostInstallTasks.Select(x => x.Name + " " + x.Progress.ToString()).ToList();
                if (compList != null && compList.Any())
                {
                    var autoStr = compList.Aggregate((autoName, next) => autoName + " " + next);
                    var str = string.Format(CultureInfo.CurrentCulture, "{0} {1}", PageStrings.InstallPage_Header_PostInstall, autoStr);
                    PostInstallAutomationName = ScreenReaderTextConverter.GetCleanText(str);
                }
            }

        }

        /// <inheritdoc />
        public override Result PageValidate(WizardOperation action)
        {
            // The log is opened before any reboot. Both failures are only logged, so
            // base.PageValidate still runs.
            if (OpenLog)
            {
                // Open Log file.
                try
                {
                    Process.Start(Log.DefaultLogFilePath);
                }
                catch (Exception ex)
                {
                    Log.TraceErr("Failed to load installation log: " + ex, new object[] { });
                }
            }

            // A reboot is never started when navigating Back; the stored install result is passed
            // to the reboot call.
            if (Reboot && action != WizardOperation.Back)
            {
                try
                {
                    Log.TraceMsg("Initiating system reboot.", new object[] { });
                    CoreUtilities.Reboot(_result);
                }
                catch (Exception e)
                {
                    Log.TraceErr("Failed to reboot the system, exception {0}", new object[] { e.Message });
                }
            }
            return base.PageValidate(action);
        }

        /// <summary>
        /// Precedence: a nonfatal error gives Incomplete whatever the result. Otherwise a canceled
        /// run gives Rebooting for RebootRequired and Canceled for anything else. Otherwise the
        /// result decides, and any result not listed leaves State unchanged.
        /// </summary>
        private void SetCurrentState()
        {
            if (InstallationEnvironment.Manager.InstallContext.InstallNonfatalError)
            {
                State = FinishedState.Incomplete;
            }
            else if (BaseDataModel.Canceled)
            {
                State = Result == InstallResult.RebootRequired ?
                    FinishedState.Rebooting :
                    FinishedState.Canceled;
            }
            else
            {
                switch (Result)
                {
                    case InstallResult.Success:
                    case InstallResult.RebootRequired:
                    case InstallResult.RebootPendingCorruptedImage:
                        State = FinishedState.Complete;
                        break;
                    case InstallResult.Failure:
                    case InstallResult.Error:
                    case InstallResult.Unknown:
                        State = FinishedState.Failed;
                        break;
                    default:
                        break;
                }
            }
        }

        public ICommand WhyFailedCommand { get; private set; }

        /// <summary>
        /// Opens the Exception page
        /// </summary>
        public void WhyFailedCommandExecute(string title)
        {
            // Both dialog services are resolved from the container on every call.
            var host = InstallationEnvironment.Container.Resolve<IDialogHost>();
            var messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();
            var ex = InstallationEnvironment.Manager.InstallContext.UI.Error;
            // The as-cast also accepts subclasses, unlike the exact type check in PageActivate;
            // those errors get the detailed ExceptionViewModel with the given title, and all other
            // errors get the generic error dialog.
            var exception = ex as ComponentInstallException;

            if (exception != null)
            {
                var exceptionViewModel = new ExceptionViewModel(InstallationEnvironment.Container, title, exception);
                messageDialog.Show(host, exceptionViewModel);
            }
            else
            {
                messageDialog.ShowError(host, ex);
            }
        }
    }
}

/*
 * Drives the wizard page where the user picks which component groups to install, remove or
 * reconfigure, and where the install folder is chosen. For a ServerDataModel, the constructor
 * looks up four server groups. PageActivate rebuilds the visible list from either the preselected
 * components or all groups, filtered by install mode and each group's install state. Each listed
 * group's PropertyChanged feeds GroupViewModelPropertyChanged, which keeps NextButtonEnabled,
 * SelectAll and a change flag in step, and SelectAll in turn drives SelectAllChanged. PageValidate
 * runs a prerequisite check and backs up controller addresses on a back move; PageActivate
 * restores them on the next forward move.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    #region using
    using Obrotro.Console.Common;
    using Obrotro.Console.CommonControls.DialogHost;
    using Obrotro.Console.CommonControls.Services;
    using Obrotro.MetaInstaller.Exceptions;
    using Obrotro.MetaInstaller.UI.Common.Commands;
    using Obrotro.MetaInstaller.UI.Common.Controls;
    using Obrotro.MetaInstaller.UI.Controls;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.Vda.ComponentGroups;
    using Obrotro.MetaInstaller.WizardFramework;
    using Microsoft.Practices.Unity;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using CompGroup = Obrotro.MetaInstaller.Server.ComponentGroups;
    using SPACompGroup = Obrotro.MetaInstaller.SPA.ComponentGroups;
    using Components = Obrotro.MetaInstaller.Vda.Components;
    #endregion

    public class ComponentPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Backing field. The InstallPath setter drops every value while this is false.
        /// </summary>
        private bool _canChangeInstallPath;
        private bool _selectAll;

        /// <summary>
        /// Three levels up from the local application data folder: with
        /// C:\Users\&lt;user&gt;\AppData\Local this yields C:\Users. The InstallPath setter refuses
        /// any path containing this string, compared case-insensitively.
        /// </summary>
        private readonly string _usersDirectory = Directory.GetParent(
                                                      Directory.GetParent(
                                                          Directory.GetParent(
                                                              System.Environment.GetFolderPath(
                                                              System.Environment.SpecialFolder
                                                                    .LocalApplicationData)).FullName).FullName)
                                                               .FullName;

        /// <summary>
        /// Warning text with _usersDirectory filled in, built once in the constructor and shown
        /// whenever a chosen path lies under that folder.
        /// </summary>
        private readonly string _userDirWarning;
        /// <summary>
        /// Set when a listed group's IsSelected changes after PageActivate has finished, which
        /// makes PageValidate refresh the prerequisite list; PageActivate resets it.
        /// </summary>
        private bool _anythingChanged;
        private bool _oneOrLessItems;

        /// <summary>
        /// These four fields are found in the constructor only for a ServerDataModel and stay null
        /// otherwise or when a lookup fails. The controller backup and restore run only when
        /// controller, webStudio and desktopDirector are all non-null.
        /// </summary>
        private ComponentGroupViewModel controller;
        private ComponentGroupViewModel webStudio;
        private ComponentGroupViewModel desktopDirector;
        private ComponentGroupViewModel spaBroker;

        private string _noComponentsMessage;

        /// <summary>
        /// Space-separated controller names saved by PageValidate on a back move and written back
        /// by PageActivate on the next forward move. Because it starts empty, a forward move before
        /// any back move sets ControllerNames to empty and adds no addresses.
        /// </summary>
        private string _backupControllers = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentPageViewModel"/> class
        /// </summary>
        /// <param name="mainWindowViewModel">The MainWindowViewModel.</param>
        /// <param name="dataModel">The data model being used by the wizard.</param>
        public ComponentPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            // Fills the users directory into the warning format once, so the InstallPath setter
            // only has to show the result.
            this._userDirWarning = string.Format(CultureInfo.CurrentCulture, PageStrings.ComponentPage_NotInUsersDirectory,
                this._usersDirectory);

            // Only Remove picks the remove titles; every other mode, RemoveSilent and Reconfigure
            // included, gets the install titles.
            if (InstallationEnvironment.InstallationMode == InstallMode.Remove)
            {
                PageTitle = PageStrings.ComponentPage_PageTitle_Remove;
                NavigationTitle = PageStrings.ComponentPage_NavigationTitle_Remove;
            }
            else
            {
                PageTitle = PageStrings.ComponentPage_PageTitle_Install;
                NavigationTitle = PageStrings.ComponentPage_NavigationTitle_Install;
            }

            // Always executable; the handler and the InstallPath setter decide whether a picked
            // folder is kept.
            ChangeFolderCommand = new SimpleParameterCommand(this.ChangeFolderCommandExecute, o => true);

            // A disabled page skips the rest, so the group lists stay null, no handlers are
            // registered and CanChangeInstallPath keeps its default of false.
            if (!Enabled)
            {
                return;
            }

            if (dataModel is ServerDataModel)
            {
                try
                {
                    // Single throws when a group type is missing or appears more than once. The
                    // catch then leaves that field and every later one null, while fields assigned
                    // before it keep their values.
                    this.controller =
                        this.BaseDataModel
                            .ComponentGroups.Single(x => x.ComponentGroup is CompGroup.BrokerServicesComponentGroup);
                    this.webStudio =
                        this.BaseDataModel
                            .ComponentGroups.Single(x => x.ComponentGroup is CompGroup.WebStudioComponentGroup);
                    this.desktopDirector =
                        this.BaseDataModel
                            .ComponentGroups.Single(x => x.ComponentGroup is CompGroup.DmcComponentGroup);
                    this.spaBroker =
                        this.BaseDataModel
                            .ComponentGroups.Single(x => x.ComponentGroup is SPACompGroup.SPABrokerComponentGroup);
                }
                catch (Exception)
                {
                    Log.TraceErr("ServerControllerPageViewModel: One or more server component groups not found.");
                }

                // Recomputed for server installs once the groups are known. GetPageState can also
                // add to PreselectedComponents as a side effect in remove mode.
                this.Enabled = GetPageState();
            }
            else if (dataModel is VdaDataModel)
            {
                try
                {
                    // Starts the plugin group unselected; PageActivate may select it again in
                    // install or upgrade with preselection. If the group is missing or appears
                    // twice, Single throws and only a trace is written.
                    this.BaseDataModel.ComponentGroups
                         .Single(x => x.ComponentGroup is PluginComponentGroup).IsSelected = false;
                }
                catch (Exception)
                {
                    Log.TraceErr("ComponentGroupViewModel: receiver component groups not found.");
                }
            }

            // The writable list stays private; views bind to the read-only wrapper, which shows
            // every Add and Clear made by PageActivate.
            this._WritableAvailableComponentGroups = new ObservableCollection<ComponentGroupViewModel>();
            this.AvailableComponentGroups = new ReadOnlyObservableCollection<ComponentGroupViewModel>(this._WritableAvailableComponentGroups);

            // When the data model's InstallPath changes elsewhere, the value is pushed back
            // through the InstallPath setter, so its checks run again and the view gets a change
            // notice.
            this.RegisterOnPropertyChangedHandler(() => this.BaseDataModel.InstallPath, () => this.InstallPath = this.BaseDataModel.InstallPath);
            // Any change of SelectAll, whether from the check box or from code in this class, runs
            // SelectAllChanged.
            this.RegisterOnPropertyChangedHandler(() => this.SelectAll, this.SelectAllChanged);

            // Set after the handlers are registered. Changing the path needs Install mode with
            // neither an upgrade in progress nor this version already installed.
            this.CanChangeInstallPath = InstallationEnvironment.InstallationMode == InstallMode.Install 
                &&
                !InstallationEnvironment.Upgrading && !InstallationEnvironment.ThisVersionInstalled;
                //Don't allow changing the install path when upgrading half way through - changing path would lead to upgrade and normal install
        }

        /// <summary>
        /// Asks for a folder starting at the current path and keeps it only if it passes three
        /// checks in turn. These are a general path validation, a special-directory check against
        /// the USERPROFILE variable, and then the InstallPath setter's own checks, which warn
        /// instead of reporting an error.
        /// </summary>
        private void ChangeFolderCommandExecute(object obj)
        {
            var folderDlg = new OpenFolderDialog
                                {
                                    SelectedPath = InstallPath
                                };

            // Any result other than Ok, such as a cancel, leaves the path untouched.
            if (folderDlg.ShowDialog() != Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                return;
            }

            try
            {
                // Validation reports failure only by throwing; the exception is logged and a
                // generic invalid-path error is shown.
                CoreUtilities.ValidatePath(folderDlg.SelectedPath, false);
            }
            catch (Exception e)
            {
                Log.TraceException(e);
                CoreUtilities.ReportError(PageStrings.ComponentPage_InvalidPath);

                // no valid path found, do not store it
                return;
            }

            // If user picked "USERPROFILE" directory with one additional level (not
            // allowed), report an error and keep the current path.
            if (CoreUtilities.SpecialDirectoryCheck(folderDlg.SelectedPath, Environment.GetEnvironmentVariable("UserProfile")))
            {
                CoreUtilities.ReportError(PageStrings.ComponentPage_InvalidPathUSERPROFILE);
                return;
            }

            // Goes through the setter, so a folder accepted here can still be refused with a
            // warning or dropped while CanChangeInstallPath is false.
            this.InstallPath = folderDlg.SelectedPath;
        }


        #region public ICommand

        /// <summary>
        /// Gets a backing field for a list of components groups that can be seen in UI.
        /// Corresponding UI can register PropertyChange event to get notified whenever items are added/removed to it.
        /// </summary>
        private ObservableCollection<ComponentGroupViewModel> _WritableAvailableComponentGroups { get; set; }

        /// <summary>
        /// Gets a read-only list that can bo bind to UI.
        /// </summary>
        public ReadOnlyObservableCollection<ComponentGroupViewModel> AvailableComponentGroups { get; private set; }

        public ICommand ChangeFolderCommand { get; private set; }

        #endregion

        /// <summary>
        /// Gets or sets CanChangeInstallPath
        /// </summary>
        public bool CanChangeInstallPath
        {
            get
            {
                return this._canChangeInstallPath;
            }
            set
            {
                this.OnPropertyChanged(ref this._canChangeInstallPath, value, () => this.CanChangeInstallPath);
            }
        }


        /// <summary>
        /// Empty while the list has items; PageActivate fills it with one of several texts when
        /// nothing is listed.
        /// </summary>
        public string NoComponentsMessage
        {
            get
            {
                return this._noComponentsMessage;
            }
            set
            {
                this.OnPropertyChanged(ref this._noComponentsMessage, value, () => this.NoComponentsMessage);
            }
        }

        /// <summary>
        /// Treats a folder as read-only when reading its access control throws any exception; a
        /// successful read returns false.
        /// </summary>
        private static bool ReadOnlyFolder(string path)
        {
            try
            {
                System.IO.Directory.GetAccessControl(path);
                // No error occurred attempting to get the access control, due to high privilege (administrator)
                // Assume the folder is not readonly as we will be able to install on it.
                return false;
            }
            catch
            {
                // An error occurred so we assume the folder is readonly as we couldn't adjust its access control.
                return true;
            }
        }

        /// <summary>
        /// Gets or sets InstallPath
        /// </summary>
        public string InstallPath
        {
            get
            {
                return this.BaseDataModel.InstallPath;
            }
            set
            {
                // Every assignment is dropped without a message while path changes are disallowed,
                // including the pushback from the data model handler.
                if (!CanChangeInstallPath)
                {
                    return;
                }

                if (!value.ToUpper(CultureInfo.InvariantCulture).Contains(this._usersDirectory.ToUpper(CultureInfo.InvariantCulture)))
                {
                    if (!ComponentPageViewModel.ReadOnlyFolder(value))
                    {
                        // The helper targets BaseDataModel.InstallPath, the same value the getter
                        // reads, and raises the change as InstallPath; this is the only place the
                        // setter stores a value.
                        OnPropertyChanged(() => this.BaseDataModel.InstallPath, value, () => this.InstallPath);
                    }
                    else
                    {
                        // A refused value is not stored, so the previous path stays in effect.
                        CoreUtilities.ReportWarning(PageStrings.ComponentPage_ReadOnlyFolder);
                    }
                }
                else
                {
                    CoreUtilities.ReportWarning(this._userDirWarning);
                }
            }
        }

        /// <summary>
        /// This flag is used to indicate if there are no components 
        /// to install or there is just one to install.
        /// The backing field for this is only set inside PageActivate().
        /// </summary>
        public bool OneOrLessItems
        {
            get
            {
                return this._oneOrLessItems;
            }
            set
            {
                this.OnPropertyChanged(ref this._oneOrLessItems, value, () => this.OneOrLessItems);
            }
        }

        /// <summary>
        /// Two-way flag for the select-all box; each change runs SelectAllChanged through the
        /// handler registered in the constructor.
        /// </summary>
        public bool SelectAll
        {
            get { return this._selectAll; }
            set { this.OnPropertyChanged(ref this._selectAll, value, () => this.SelectAll); }
        }

        /// <summary>
        /// True only for an install on a ServerDataModel where the license server or DMC group is
        /// preselected, and either more than one component is preselected or some version of
        /// MetaInstallerComponent is installed. With only the license server preselected on a
        /// machine without that component, it is false; with a second preselected group, it is
        /// true.
        /// </summary>
        public bool IsServerInstallation
        {
            get
            {
                // Fetched on every read, but dereferenced only when one of the two groups is
                // preselected and at most one component is preselected.
                MetaInstallerComponent component = InstallationEnvironment.Manager.GetComponent<MetaInstallerComponent>();
                bool LicenseServerPreselected = InstallationEnvironment.UserPrefs.PreselectedComponents.Any(x => x is CompGroup.LicenseServerComponentGroup);
                bool IsDMC = InstallationEnvironment.UserPrefs.PreselectedComponents.Any(x => x is CompGroup.DmcComponentGroup);
                return (InstallationEnvironment.InstallationMode == InstallMode.Install && (this.BaseDataModel is ServerDataModel) && ((LicenseServerPreselected || IsDMC) && (InstallationEnvironment.UserPrefs.PreselectedComponents.Count() > 1 || component.AVersionIsInstalled)));
            }
        }

        public bool IsVdaInstallation
        {
            // Plain negation, so any case that fails a test in IsServerInstallation counts here,
            // even on a ServerDataModel.
            get { return !this.IsServerInstallation; }
        }

        /// <summary>
        /// Called whenever property of any ComponentGroupViewModel changes.
        /// Only interested in the event that is triggered by IsSelected property change
        /// as it tells which component/app is selected now.
        /// </summary>
        /// <param name="sender">ComponentGroupViewModel</param>
        /// <param name="e">PropertyChanged event arguments</param>
        private void GroupViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ComponentGroupViewModel senders matter; any other sender is ignored.
            var group = sender as ComponentGroupViewModel;
            if (group == null)
            {
                return;
            }

            // The property name comes from an expression, so the comparison follows a rename of
            // IsSelected.
            if (string.Equals(e.PropertyName, ReflectionUtilities.GetPropertyName(() => group.IsSelected)))
            {
                // Next needs at least one selection. SelectAll becomes true when every group is
                // selected or disabled, so a disabled, unselected group does not hold the box
                // back.
                NextButtonEnabled = AvailableComponentGroups.Any(component => component.IsSelected);
                // Writing SelectAll here re-enters SelectAllChanged. With three enabled groups all
                // selected, unticking one turns SelectAll false; SelectAllChanged still sees two
                // selected, neither of its conditions holds, and the other two stay ticked.
                SelectAll = AvailableComponentGroups.All(component => component.IsSelected || !component.Enabled);
                // Marks the selection as changed so that PageValidate refreshes the prerequisites.
                this._anythingChanged = true;
            }
        }

        /// <summary>
        /// Select all components if SelectAll is true.
        /// Unselect all enabled components if SelectAll is false and either none or all of them are selected.
        /// </summary>
        private void SelectAllChanged()
        {
            // Ticking the box selects every listed group, disabled ones included. Each change
            // fires GroupViewModelPropertyChanged, which writes SelectAll back as true.
            if (this.SelectAll)
            {
                foreach (ComponentGroupViewModel t in AvailableComponentGroups)
                {
                    t.IsSelected = true;
                }
            }
            else if (AvailableComponentGroups.Any(component => component.IsSelected || !component.Enabled) == false
                    || AvailableComponentGroups.All(component => component.IsSelected || !component.Enabled))
            {
                // Reached only when no group is selected-or-disabled, or all are, and clears
                // enabled groups only. With three enabled groups all selected, unticking the box
                // meets the All test and clears all three; a partial selection that turned
                // SelectAll false is left as it is.
                foreach (ComponentGroupViewModel t in AvailableComponentGroups.Where(t => t.Enabled))
                {
                    t.IsSelected = false;
                }
            }

            // Recomputed after either branch so that Next follows the new selection.
            NextButtonEnabled = AvailableComponentGroups.Any(component => component.IsSelected);
        }

        /// <summary>
        /// Adds the group only when it reports that it can be installed on this machine. The
        /// install and upgrade paths use this, while remove and reconfigure add groups directly;
        /// derived pages can override the filter.
        /// </summary>
        public virtual void InsertComponentIntoList(ComponentGroupViewModel c, ObservableCollection<ComponentGroupViewModel> comList)
        {
            if (c.ComponentGroup.CanInstallOnThisMachine())
            {
                comList.Add(c);
            }
        }

        /// <summary>
        /// The PageActived gets called when Wizard moves to this page as a result of user actions.
        /// In this method, all available components that are already installed are filtered out.
        /// The filtered list can be bind to UI over a ReadOnlyObservableCollection interface.
        /// </summary>
        /// <param name="action">Wizard operation.</param>
        /// <returns>Wizard result.</returns>
        public override Result PageActivate(WizardOperation action)
        {
            // Only when moving forward during an install
            // and only when [Web Studio] is currently not selected:
            // restore the backed up controller addresses.
            if (
                this.desktopDirector != null && this.webStudio !=null && this.controller != null &&
                action == WizardOperation.GoForward && InstallationEnvironment.InstallationMode == InstallMode.Install
                && (!this.webStudio.IsSelected))
            {
                // Restores the names only when the controller group is selected or desktopDirector
                // is not, which is the same test PageValidate uses when it backs them up.
                if (this.controller.IsSelected || !desktopDirector.IsSelected)
                {
                    InstallationEnvironment.UserPrefs.ControllerNames = this._backupControllers;
                    if (!String.IsNullOrEmpty(InstallationEnvironment.UserPrefs.ControllerNames))
                    {
                        // Each space-separated name becomes an address whose 1-based Index
                        // continues after existing entries. Two names added to an empty list get
                        // indices 1 and 2; with one existing entry, they get 2 and 3.
                        foreach (string item in InstallationEnvironment.UserPrefs.ControllerNames.Split(' '))
                        {
                            AddressViewModel controller;
                            controller = new AddressViewModel
                                {
                                    Address = item,
                                    Index = ((ServerDataModel)this.DataModel).ControllerAddresses.Count + 1
                                };

                            ((ServerDataModel) DataModel).ControllerAddresses.Add(controller);
                        }
                    }
                }
            }

            // deregister all the events
            foreach (var componentGroup in this.AvailableComponentGroups)
            {
                // Handlers are removed before the list is cleared so that repeated activations do
                // not subscribe the page twice to the same group.
                componentGroup.PropertyChanged -= this.GroupViewModelPropertyChanged;
            }

            // clear list and make it ready for next use
            this._WritableAvailableComponentGroups.Clear();

            // Base activation runs on the emptied list, before this visit's groups are gathered.
            base.PageActivate(action);

            #region This bit will display components in controls given and check Windows/ Xen apps installtion status as required.

            // if preselected components are passed thru then use those to figure out
            // which components are already installed on this machine, and only show those
            // which are left to be installed. Also register this ViewModel class for
            // any PropertyChanged event on ComponentGroupViewModel objects.
            if (0 < InstallationEnvironment.UserPrefs.PreselectedComponents.Count)
            {
                // With preselection, each component is matched to its view model by reference;
                // First throws if a preselected group has no view model.
                foreach (IInstallableComponentGroup component in InstallationEnvironment.UserPrefs.PreselectedComponents)
                {
                    // The group's own status decides inclusion, with a different rule per mode.
                    InstallState state = component.InstallationStatus(false);
                    switch (InstallationEnvironment.InstallationMode)
                    {
                        case InstallMode.Remove: //Fall thru
                        case InstallMode.RemoveSilent:
                            if (state == InstallState.Installed || state == InstallState.Reconfigurable)
                            {
                                ComponentGroupViewModel c = this.BaseDataModel.ComponentGroups.First(c_ => c_.ComponentGroup == component);
                                
                                // In remove modes the plugin group is enabled and listed
                                // unselected, so it is not removed unless the user ticks it.
                                if (component is PluginComponentGroup)
                                {
                                    c.Enabled = true;
                                    c.IsSelected = false;
                                }
                                
                                this._WritableAvailableComponentGroups.Add(c);
                            }
                            break;
                        case InstallMode.Install: //Fall thru
                        case InstallMode.Upgrade:
                            // Any state other than Installed counts, so Reconfigurable groups are
                            // offered for install too.
                            if (state != InstallState.Installed)
                            {
                                ComponentGroupViewModel c = this.BaseDataModel.ComponentGroups.First(c_ => c_.ComponentGroup == component);

                                if (component is PluginComponentGroup)
                                {
                                    c.Enabled = true;
                                    // Preselected only when some version of the workspace app
                                    // component is installed.
                                    c.IsSelected = InstallationEnvironment.Manager.GetComponent<Components.ObrotroWorkspaceAppComponent>().AVersionIsInstalled;
                                }
                                
                                // Unlike the remove branch, this goes through
                                // InsertComponentIntoList, so groups that cannot install on this
                                // machine are dropped.
                                this.InsertComponentIntoList(c, this._WritableAvailableComponentGroups);
                            }
                            break;
                        case InstallMode.Reconfigure:
                            if (component.IsReconfigurable())
                            {
                                // Reconfigure lists only groups that report themselves
                                // reconfigurable, whatever their install state.
                                this._WritableAvailableComponentGroups.Add(this.BaseDataModel.ComponentGroups.First(c => c.ComponentGroup == component));
                            }
                            break;
                        default:
                            {
                                Log.TraceErr("Unknown InstallMode");
                                // An unexpected mode ends activation with an exception, leaving
                                // the list partly filled.
                                throw new MetaInstallerException("Unknown InstallMode", true);
                            }
                    }
                }
            }
            else // Populate components here
            {
                // Without preselection, every group is checked with the same mode rules but with
                // no special case for the plugin group.
                foreach (ComponentGroupViewModel componentGroupViewModel in this.BaseDataModel.ComponentGroups)
                {
                    InstallState state = componentGroupViewModel.InstallationStatus(false);
                    switch (InstallationEnvironment.InstallationMode)
                    {
                        case InstallMode.Remove: //Fall thru
                        case InstallMode.RemoveSilent:
                            if (state == InstallState.Installed || state == InstallState.Reconfigurable)
                            {
                                this._WritableAvailableComponentGroups.Add(componentGroupViewModel);
                            }
                       
                            break;
                        case InstallMode.Install: //Fall thru
                        case InstallMode.Upgrade:
                            if (state != InstallState.Installed)
                            {
                                this.InsertComponentIntoList(componentGroupViewModel, this._WritableAvailableComponentGroups);
                            }
                            break;
                        case InstallMode.Reconfigure:
                            if (componentGroupViewModel.ComponentGroup.IsReconfigurable())
                            {
                                this._WritableAvailableComponentGroups.Add(componentGroupViewModel);
                            }
                            break;
                        default:
                            {
                                Log.TraceErr("Unknown InstallMode");
                                throw new MetaInstallerException("Unknown InstallMode", true);
                            }
                    }
                }
            }

            #endregion

            #region This bit works on what page to show depending on whats selected or whats been given as input, available to install/ remove on the machine

            // An empty list leads to one of three outcomes: removal of the meta installer in
            // remove modes, the all-installed text for an underlying reconfigure or upgrade, or
            // otherwise a text chosen by whether anything could install here.
            if (this.AvailableComponentGroups.Count == 0)
            {
                if (InstallationEnvironment.InstallationMode == InstallMode.Remove ||
                    InstallationEnvironment.InstallationMode == InstallMode.RemoveSilent)
                {
                    // Removal runs at once with the manager's install context; activation then
                    // carries on and still returns Success.
                    InstallationEnvironment.Manager.GetComponent<MetaInstallerComponent>().Remove(InstallationEnvironment.Manager.InstallContext);
                }
                else if (InstallationEnvironment.UnderlyingInstallMode == InstallMode.Reconfigure || InstallationEnvironment.UnderlyingInstallMode == InstallMode.Upgrade)
                {
                    // This test reads UnderlyingInstallMode, not InstallationMode.
                    this.NoComponentsMessage = PageStrings.AllComponentsInstalled;
                }
                else
                {
                    // if user are left w/o any components it mostly becaused
                    // no component group can be installed on this machine
                    bool atLeast1 = false;
                    // Scans every group, not just the listed ones, for one that can install on
                    // this machine; the loop does not stop at the first hit.
                    foreach (ComponentGroupViewModel componentGroupViewModel in this.BaseDataModel.ComponentGroups)
                    {
                        if (componentGroupViewModel.ComponentGroup.CanInstallOnThisMachine())
                        {
                            atLeast1 = true;
                        }
                    }
                    if (!atLeast1)
                    {
                        // When no group can install here, the incompatibility text is filled with
                        // the logged event reason and the default log file path.
                        NoComponentsMessage = string.Format(CultureInfo.CurrentCulture, PageStrings.IncompatibleComponentInstalled, Log.EventReason, Log.DefaultLogFilePath);
                    }
                    else
                    {
                        // In Install mode, the IsXenAppInstalled check picks between its own text
                        // and AllComponentsInstalled; any other mode reaching here shows
                        // NoComponentsAvailableToRemove.
                        NoComponentsMessage = InstallationEnvironment.InstallationMode == InstallMode.Install  ? InstallationManager.IsXenAppInstalled() ? PageStrings.InstallationOptions_XenAppInstalled : PageStrings.AllComponentsInstalled : PageStrings.NoComponentsAvailableToRemove;
                    }
                }
            }
            else
            {
                this.NoComponentsMessage = string.Empty;
            }

            #endregion

            // register page's eventhandler for the PropertyChanged of each component group
            foreach (ComponentGroupViewModel componentGroup in this.AvailableComponentGroups)
            {
                // Subscribed only after the list and the plugin selections are settled, so those
                // setup changes do not set _anythingChanged.
                componentGroup.PropertyChanged += this.GroupViewModelPropertyChanged;
            }

            this.NextButtonEnabled = this.AvailableComponentGroups.Any(component => component.IsSelected);

            // Reset so that only selection changes made during this visit trigger a prerequisite
            // refresh.
            this._anythingChanged = false;

            // Counts enabled groups only: two listed groups with one of them disabled give a count
            // of 1, so OneOrLessItems is true.
            OneOrLessItems = this.AvailableComponentGroups.Count(componentGroup => componentGroup.Enabled) <= 1;
            // Here SelectAll needs every group selected, disabled ones included; a change runs
            // SelectAllChanged through the registered handler.
            SelectAll = this.AvailableComponentGroups.All(component => component.IsSelected);

            if (this.OnPageActivate != null)
            {
                // Raised last so that subscribers see the final list and flags.
                this.OnPageActivate();
            }

            return Result.Success;
        }

        /// <summary>
        /// Validates the intput on this page.
        /// Called when user clicks Next, Finish, or Apply.
        /// </summary>
        /// <param name="action">The current navigation operation direction.</param>
        /// <returns>Result.Success if User press next or finish, else Result.Block.</returns>
        public override Result PageValidate(WizardOperation action)
        {
            // Runs first on every navigation action, back moves included.
            if (!CoreUtilities.VdaPreCheckTests(CoreUtilities.VdaPreCheckTestsCase.WinMediaFeatureNotInstalled))
            {
                IDialogHost dialog = InstallationEnvironment.Container.Resolve<IDialogHost>();
                IMessageDialog dialogBoxService = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                SimpleMessage sMsg = new SimpleMessage(new SimpleMessageViewModel(PageStrings.ComponentPage_VdaPreCheckTests_Case1));
                // Cancel disables Next and blocks navigation; OK logs the choice, records the
                // override in the user preferences and continues.
                if (dialogBoxService.ShowOkCancelMessage(dialog, sMsg) == MessageDialogButton.Cancel)
                {
                    base.NextButtonEnabled = false;
                    return Result.Blocked;
                }
                else
                {
                    Log.TraceErr("User Override of Windows Media Feature not installed.");
                    InstallationEnvironment.UserPrefs.UserOverridenMediaFeature = true;
                }
            }

            // When going back during an install with [Web Studio] not selected,
            // back up the controller addresses and clear them.
            if (
                this.desktopDirector != null && this.webStudio !=null && this.controller != null && 
                action == WizardOperation.GoBack && InstallationEnvironment.InstallationMode == InstallMode.Install
                && (!this.webStudio.IsSelected))
            {
                // Saves the current names, then empties both ControllerNames and the server data
                // model's address list so that PageActivate can rebuild them on the next forward
                // move.
                if (this.controller.IsSelected || !desktopDirector.IsSelected)
                {
                    this._backupControllers = InstallationEnvironment.UserPrefs.ControllerNames;
                    InstallationEnvironment.UserPrefs.ControllerNames = String.Empty;
                    ((ServerDataModel)this.DataModel).ControllerAddresses.Clear();
                }
            }

            // Prerequisites are recomputed only when a selection changed since the last
            // activation.
            if (this._anythingChanged)
            {
                this.BaseDataModel.UpdatePrerequisiteList();
            }

            // The final result comes from the base validation.
            return base.PageValidate(action);
        }

        /// <summary>
        /// Gets if we are Installing or not (Removing/ Upgrading). This is used in output view.
        /// </summary>
        public static bool Installing
        {
            // Depends on the mode alone, so Upgrade and Reconfigure read false.
            get { return InstallationEnvironment.InstallationMode == InstallMode.Install; }
        }

        /// <summary>
        /// Determines whether this page is enabled.
        /// </summary>
        /// <returns>True if the page is enabled, otherwise false.</returns>
        public override bool GetPageState()
        {
            // Resumed installs and reconfigure never show the page.
            if (InstallationEnvironment.UserPrefs.InstallationResuming
                || InstallationEnvironment.InstallationMode == InstallMode.Reconfigure)
            {
                return false;
            }

            if (InstallationEnvironment.Upgrading)
            {
                // During an upgrade the page appears only when the plugin group is preselected.
                return InstallationEnvironment.UserPrefs.PreselectedComponents.Any(x => x is PluginComponentGroup);
            }

            // With no preselection, the page is always shown.
            if (InstallationEnvironment.UserPrefs.PreselectedComponents.Count == 0)
            {
                return true;
            }

            switch (InstallationEnvironment.InstallationMode)
            {
                case InstallMode.Install:
                    // Always display page if its an install
                    return true;
                case InstallMode.Remove: //Fall thru
                case InstallMode.RemoveSilent:
                    {
                        Components.ObrotroWorkspaceAppComponent workspace;

                        bool appProtection = false;
                        // Only the Vda product name gets extra handling; for any other product,
                        // appProtection stays false.
                        switch (InstallationEnvironment.Manager.ProductName)
                        {
                            case ProductName.Vda:
                                workspace = InstallationEnvironment.Manager.GetComponent<Components.ObrotroWorkspaceAppComponent>();
                                // appProtection needs both the workspace app component installed
                                // and the VDA meta installer.
                                appProtection = workspace.AVersionIsInstalled && CoreUtilities.IsVdaMetaInstaller;

                                if (appProtection)
                                {
                                    // Side effect: adds the first available plugin group to the
                                    // preselected list when none is there, so PageActivate lists
                                    // it. First throws if no plugin group is available.
                                    if (!InstallationEnvironment.UserPrefs.PreselectedComponents.Any(x => x is PluginComponentGroup))
                                        InstallationEnvironment.UserPrefs.PreselectedComponents.Add(InstallationEnvironment.AvailableInstallationGroups.First(x => x is PluginComponentGroup));
                                }

                                break;
                        }

                        if (!appProtection)
                        {
                            // Without appProtection, the result is true only when no group reports
                            // Installed or Reconfigurable.
                            return !this.BaseDataModel.ComponentGroups.Any(component =>
                            {
                                InstallState status = component.ComponentGroup.InstallationStatus(false);
                                return (status == InstallState.Installed || status == InstallState.Reconfigurable);
                            });
                        }

                        return true;
                    }
            }

            // Modes not handled above, such as Upgrade with preselection while the upgrade flag is
            // off, hide the page.
            return false;
        }

        internal delegate void PageActivateDelegate();
        /// <summary>
        /// Raised at the end of each PageActivate when a handler is attached.
        /// </summary>
        internal event PageActivateDelegate OnPageActivate;
    }
}

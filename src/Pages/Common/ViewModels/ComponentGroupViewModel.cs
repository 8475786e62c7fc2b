using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// A component group as the components, summary, progress and finished pages show it: whether it is
    /// selected, its progress and the firewall ports it needs.
    /// </summary>
    public class ComponentGroupViewModel : BaseViewModel, IFirewallOptionViewModel
    {
        private readonly BaseDataModel _dataModel;
        private readonly string _taskName;
        private bool _isSelected;
        private bool _enabled;
        private ProgressState _progress;
        private string _firewallName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentGroupViewModel"/> class for a component group.
        /// </summary>
        /// <param name="componentGroup">The component group.</param>
        /// <param name="dataModel">The data model whose firewall options the group joins while it is selected.</param>
        public ComponentGroupViewModel(IInstallableComponentGroup componentGroup, BaseDataModel dataModel)
        {
            ComponentGroup = componentGroup;
            _dataModel = dataModel;
            _enabled = true;
            // A null port list from the group becomes empty. UDP ports always start empty.
            TcpPorts = new ObservableCollection<string>(componentGroup.TcpPorts ?? new string[0]);
            UdpPorts = new ObservableCollection<string>();
            // The field is set directly so that construction raises no property change and no
            // IsSelectedChangedEvent. The firewall list is then synced explicitly.
            _isSelected = SelectedAtStart(componentGroup);

            UpdateFirewallOption();
            // Subscribed after the first sync, so later port edits keep FirewallOptions membership
            // in step with the ports.
            TcpPorts.CollectionChanged += PortsChanged;
            UdpPorts.CollectionChanged += PortsChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentGroupViewModel"/> class for a task that the
        /// installation runs after the groups (it has a name and a progress, no component group).
        /// </summary>
        /// <param name="taskName">The name of the task.</param>
        internal ComponentGroupViewModel(string taskName)
        {
            // A task instance has no data model, so it never joins FirewallOptions. With no group,
            // Components is empty, Name is the task name and Description is empty.
            _taskName = taskName;
            TcpPorts = new ObservableCollection<string>();
            UdpPorts = new ObservableCollection<string>();
        }

        public delegate void IsSelectedChangedEventHandler(object sender);

        /// <summary>
        /// Raised after <see cref="IsSelected"/> has changed.
        /// </summary>
        public event IsSelectedChangedEventHandler IsSelectedChangedEvent;

        public IInstallableComponentGroup ComponentGroup { get; private set; }

        public ICollection<IInstallableComponent> Components
        {
            get { return ComponentGroup == null ? new IInstallableComponent[0] : ComponentGroup.Components; }
        }

        public string Name
        {
            get { return ComponentGroup == null ? _taskName : ComponentGroup.Name; }
        }

        /// <summary>
        /// Gets a value indicating whether leaving the group out is critical: an older version of it is installed,
        /// which would stay beside the upgraded components.
        /// </summary>
        public bool Critical
        {
            get { return ComponentGroup != null && ComponentGroup.InstallationStatus(false) == InstallState.Upgradeable; }
        }

        /// <summary>
        /// Gets the description of the group's state on this machine for the current installation mode.
        /// </summary>
        public string Description
        {
            get
            {
                if (ComponentGroup == null)
                {
                    return string.Empty;
                }

                InstallState state = ComponentGroup.InstallationStatus(false);
                // Remove wording takes precedence; the cannot-install text appears only when
                // installing.
                if (IsRemoving)
                {
                    return DescribeState(
                        state,
                        PageStrings.ComponentPage_Group_Description_RemoveNotInstalled,
                        PageStrings.ComponentPage_Group_Description_RemoveOldVersion,
                        PageStrings.ComponentPage_Group_Description_RemovePartiallyInstalled,
                        PageStrings.ComponentPage_Group_Description_RemoveAlreadyInstalled);
                }

                if (!ComponentGroup.CanInstallOnThisMachine())
                {
                    return PageStrings.ComponentPage_Group_Description_CannotInstall;
                }

                // A group that is not installed and can be installed gets an empty description.
                return DescribeState(
                    state,
                    string.Empty,
                    PageStrings.ComponentPage_Group_Description_InstallOldVersion,
                    PageStrings.ComponentPage_Group_Description_InstallPartiallyInstalled,
                    PageStrings.ComponentPage_Group_Description_InstallAlreadyInstalled);
            }
        }

        /// <summary>
        /// Gets the text a screen reader speaks for the access key of the group's check box.
        /// </summary>
        public string KeyboardShortcutAutomationName
        {
            get
            {
                string name = Name ?? string.Empty;
                // The access key is the character after the first underscore, e.g. "_Server Tools"
                // gives "S". A name without an underscore, or whose only underscore is last, gives
                // an empty string.
                int shortcutPosition = name.IndexOf("_", StringComparison.Ordinal);
                if (shortcutPosition >= 0 && shortcutPosition < name.Length - 1)
                {
                    return string.Format(CultureInfo.CurrentCulture, PageStrings.ListBoxItem_SelectionShortcutKey_AutomationName, name.Substring(shortcutPosition + 1, 1));
                }

                return string.Empty;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                // Equal values return early, so they raise neither a property change nor
                // IsSelectedChangedEvent.
                if (_isSelected == value)
                {
                    return;
                }

                OnPropertyChanged(ref _isSelected, value, () => IsSelected);
                // The firewall list is updated before handlers run, so they see the current
                // FirewallOptions.
                UpdateFirewallOption();

                IsSelectedChangedEventHandler handler = IsSelectedChangedEvent;
                if (handler != null)
                {
                    handler(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user may change the selection of the group.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { OnPropertyChanged(ref _enabled, value, () => Enabled); }
        }

        public ProgressState Progress
        {
            get
            {
                return _progress;
            }

            set
            {
                OnPropertyChanged(ref _progress, value, () => Progress);
                // AutomationTextWithState depends on Progress, so its change is raised as well.
                OnPropertyChanged(() => AutomationTextWithState);
            }
        }

        /// <summary>
        /// Gets the name of the group followed by its progress, for screen readers.
        /// </summary>
        public string AutomationTextWithState
        {
            get { return Name + " " + Progress; }
        }

        /// <summary>
        /// Gets or sets the name under which the group's ports are listed on the firewall page (by default its name).
        /// </summary>
        public string FirewallName
        {
            // A null or empty override falls back to Name.
            get { return string.IsNullOrEmpty(_firewallName) ? Name : _firewallName; }
            set { OnPropertyChanged(ref _firewallName, value, () => FirewallName); }
        }

        public ObservableCollection<string> TcpPorts { get; private set; }

        public ObservableCollection<string> UdpPorts { get; private set; }

        public InstallState InstallationStatus(bool refresh)
        {
            return ComponentGroup.InstallationStatus(refresh);
        }

        private static bool IsRemoving
        {
            get
            {
                InstallMode mode = InstallationEnvironment.InstallationMode;
                // These four modes all count as removing.
                return mode == InstallMode.Remove || mode == InstallMode.RemoveAll || mode == InstallMode.RemoveSilent || mode == InstallMode.Uninstall;
            }
        }

        private static string DescribeState(InstallState state, string notInstalled, string oldVersion, string partiallyInstalled, string installed)
        {
            switch (state)
            {
                case InstallState.NotInstalled:
                    return notInstalled;
                case InstallState.Upgradeable:
                    return oldVersion;
                case InstallState.Incomplete:
                case InstallState.Corrupt:
                    return partiallyInstalled;
                // Any other state, including Installed, uses the installed text.
                default:
                    return installed;
            }
        }

        private static bool SelectedAtStart(IInstallableComponentGroup componentGroup)
        {
            // A non-empty preselection overrides every other rule: groups outside it start
            // unselected even when reconfiguring or removing.
            ICollection<IInstallableComponentGroup> preselected = InstallationEnvironment.UserPrefs.PreselectedComponents;
            if (preselected != null && preselected.Count > 0)
            {
                return preselected.Contains(componentGroup);
            }

            // When reconfiguring, selection follows IsReconfigurable regardless of install state.
            if (InstallationEnvironment.InstallationMode == InstallMode.Reconfigure)
            {
                return componentGroup.IsReconfigurable();
            }

            InstallState state = componentGroup.InstallationStatus(false);
            if (IsRemoving)
            {
                // When removing, anything not marked NotInstalled starts selected, including old
                // and partial installs.
                return state != InstallState.NotInstalled;
            }

            // When installing, anything not fully installed that can be installed here starts
            // selected.
            return state != InstallState.Installed && componentGroup.CanInstallOnThisMachine();
        }

        private void PortsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateFirewallOption();
        }

        private void UpdateFirewallOption()
        {
            if (_dataModel == null)
            {
                return;
            }

            // Invariant: the model is in FirewallOptions exactly when it is selected and has at
            // least one port. The Contains check keeps it listed at most once.
            bool needsPorts = IsSelected && (TcpPorts.Count != 0 || UdpPorts.Count != 0);
            bool listed = _dataModel.FirewallOptions.Contains(this);
            if (needsPorts && !listed)
            {
                _dataModel.FirewallOptions.Add(this);
            }
            else if (!needsPorts && listed)
            {
                _dataModel.FirewallOptions.Remove(this);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Controls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;

namespace Obrotro.MetaInstaller.UI
{
    /// <summary>
    /// What the pages of a wizard share: the component groups and their prerequisites, the options the user
    /// chose, the controller addresses, the firewall choice and the result of the installation.
    /// </summary>
    public class BaseDataModel : BaseViewModel
    {
        private readonly ObservableCollection<ComponentGroupViewModel> _componentGroups;
        private readonly ObservableCollection<OptionViewModel> _configOptions;
        private readonly ObservableCollection<OptionViewModel> _optionalComponents;
        private readonly ObservableCollection<AddressViewModel> _controllerAddresses;
        private readonly ObservableCollection<IFirewallOptionViewModel> _firewallOptions;
        private readonly ObservableCollection<ComponentViewModel> _prerequisites;
        private readonly ReadOnlyObservableCollection<ComponentViewModel> _readOnlyPrerequisites;
        private readonly ReadOnlyObservableCollection<ComponentGroupViewModel> _readOnlyPostInstallTasks;

        private bool _canceled;
        private bool _ceipConfigure;
        private InstallResult _result;

        public BaseDataModel()
        {
            _firewallOptions = new ObservableCollection<IFirewallOptionViewModel>();
            _configOptions = new ObservableCollection<OptionViewModel>();
            _optionalComponents = new ObservableCollection<OptionViewModel>();

            _controllerAddresses = new ObservableCollection<AddressViewModel>();
            // Subscribe before any address is added, so each later add, remove or replace rewrites
            // ControllerNames. Editing the Address of an entry already in the list does not raise
            // this event; call UpdateControllerString after such edits.
            _controllerAddresses.CollectionChanged += UpdateControllerString;

            _componentGroups = new ObservableCollection<ComponentGroupViewModel>();
            // Keeps the order of AvailableInstallationGroups. Each view model gets this model so
            // it can reach the shared state.
            foreach (IInstallableComponentGroup group in InstallationEnvironment.AvailableInstallationGroups)
            {
                _componentGroups.Add(new ComponentGroupViewModel(group, this));
            }

            // Component initialization runs after the groups are installed; removal has no such step.
            var postInstallTasks = new ObservableCollection<ComponentGroupViewModel>();
            if (InstallationEnvironment.InstallationMode != InstallMode.Remove)
            {
                // The only post-install task, and it is absent when removing.
                postInstallTasks.Add(new ComponentGroupViewModel(PageStrings.InstallPage_ComponentInitialization));
            }

            // The wrapped list is local to this constructor, so which tasks it holds cannot change
            // after construction.
            _readOnlyPostInstallTasks = new ReadOnlyObservableCollection<ComponentGroupViewModel>(postInstallTasks);

            _prerequisites = new ObservableCollection<ComponentViewModel>();
            // The wrapper shows every change made to _prerequisites, but consumers cannot add or
            // remove entries.
            _readOnlyPrerequisites = new ReadOnlyObservableCollection<ComponentViewModel>(_prerequisites);
            // Must run after _componentGroups is filled, because the list depends on which groups
            // are selected. Before that it would always come out empty.
            UpdatePrerequisiteList();

            // The customer experience page is offered wherever it applies (the VDA wizards); the Server data model
            // narrows it down to a selected Controller with the telemetry service (ServerDataModel.UpdateComponentDependencies).
            _ceipConfigure = true;
        }

        /// <summary>
        /// Gets the user preferences of this installation.
        /// </summary>
        public InstallerUserPrefs UserPrefs
        {
            get { return InstallationEnvironment.UserPrefs; }
        }

        /// <summary>
        /// Gets the component groups of the product, in the order the installation handles them.
        /// </summary>
        public ObservableCollection<ComponentGroupViewModel> ComponentGroups
        {
            get { return _componentGroups; }
        }

        /// <summary>
        /// Gets the prerequisite components that the selected groups still need on this machine.
        /// </summary>
        public ReadOnlyObservableCollection<ComponentViewModel> Prerequisites
        {
            get { return _readOnlyPrerequisites; }
        }

        /// <summary>
        /// Gets the tasks the installation runs after the component groups.
        /// </summary>
        public ReadOnlyObservableCollection<ComponentGroupViewModel> ReadOnlyPostInstallTasks
        {
            get { return _readOnlyPostInstallTasks; }
        }

        /// <summary>
        /// Gets the options of the features page.
        /// </summary>
        public ObservableCollection<OptionViewModel> ConfigOptions
        {
            get { return _configOptions; }
        }

        /// <summary>
        /// Gets the options of the optional components page.
        /// </summary>
        public ObservableCollection<OptionViewModel> OptionalComponents
        {
            get { return _optionalComponents; }
        }

        /// <summary>
        /// Gets the Delivery Controller addresses; every change of the list is written back to
        /// <see cref="InstallerUserPrefs.ControllerNames"/>.
        /// </summary>
        public ObservableCollection<AddressViewModel> ControllerAddresses
        {
            get { return _controllerAddresses; }
        }

        /// <summary>
        /// Gets the selected items that need firewall ports.
        /// </summary>
        public ObservableCollection<IFirewallOptionViewModel> FirewallOptions
        {
            get { return _firewallOptions; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the installation opens the firewall ports itself
        /// (kept in <see cref="InstallerUserPrefs.ChangeFirewall"/>).
        /// </summary>
        public bool AutomaticFirewallConfig
        {
            get { return UserPrefs.ChangeFirewall; }
            set { OnPropertyChanged(() => UserPrefs.ChangeFirewall, value, () => AutomaticFirewallConfig); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user cancelled the installation.
        /// </summary>
        public bool Canceled
        {
            get { return _canceled; }
            set { OnPropertyChanged(ref _canceled, value, () => Canceled); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the customer experience (Call Home) page is offered.
        /// </summary>
        public bool CeipConfigure
        {
            get { return _ceipConfigure; }
            set { OnPropertyChanged(ref _ceipConfigure, value, () => CeipConfigure); }
        }

        /// <summary>
        /// Gets or sets the folder the components are installed in (kept in <see cref="InstallerUserPrefs.InstallPath"/>).
        /// </summary>
        public string InstallPath
        {
            get { return UserPrefs.InstallPath; }
            set { OnPropertyChanged(() => UserPrefs.InstallPath, value, () => InstallPath); }
        }

        /// <summary>
        /// Gets or sets the result of the installation.
        /// </summary>
        public InstallResult Result
        {
            get { return _result; }
            set { OnPropertyChanged(ref _result, value, () => Result); }
        }

        /// <summary>
        /// Returns the view model of the component group of type <typeparamref name="T"/>, or null.
        /// </summary>
        public ComponentGroupViewModel GetComponentViewModel<T>() where T : IInstallableComponentGroup
        {
            // Matches on the runtime type, so a group derived from T also matches. Only the first
            // match is returned.
            return _componentGroups.FirstOrDefault(group => group.ComponentGroup is T);
        }

        /// <summary>
        /// Writes the controller addresses to <see cref="InstallerUserPrefs.ControllerNames"/>, separated by spaces.
        /// </summary>
        public void UpdateControllerString()
        {
            // Null becomes empty, entries are trimmed and blanks are dropped, so the result never
            // holds double spaces. For example, [" ctl1 ", "", null, "ctl2"] becomes "ctl1 ctl2".
            UserPrefs.ControllerNames = string.Join(" ", _controllerAddresses
                .Select(address => address.Address == null ? string.Empty : address.Address.Trim())
                .Where(address => address.Length != 0)
                .ToArray());
        }

        /// <summary>
        /// Writes the controller addresses to the user preferences; handles changes of the address list.
        /// </summary>
        public void UpdateControllerString(object sender, EventArgs e)
        {
            // Has the shape of a CollectionChanged handler; the sender and arguments are ignored.
            UpdateControllerString();
        }

        /// <summary>
        /// Rebuilds <see cref="Prerequisites"/> from the prerequisite components of the selected groups that
        /// are not installed yet and that the user's choices ask for (SQL Server Express, ...), keeping the view
        /// models (and their progress) of those already listed.
        /// </summary>
        public void UpdatePrerequisiteList()
        {
            // Distinct drops a prerequisite shared by several selected groups. The IsRequested
            // filter applies only to InstallableComponent; other implementations are always kept.
            List<IInstallableComponent> needed = _componentGroups
                .Where(group => group.IsSelected)
                .SelectMany(group => group.Components)
                .Where(component => component != null && component.IsPrerequisite && !component.AlreadyInstalled)
                .Where(component => !(component is InstallableComponent) || ((InstallableComponent)component).IsRequested)
                .Distinct()
                .ToList();

            // Reuses the view model already listed for the same component, so the progress it
            // shows survives the rebuild.
            List<ComponentViewModel> prerequisites = needed
                .Select(component => _prerequisites.FirstOrDefault(viewModel => viewModel.Component == component) ?? new ComponentViewModel(component))
                .ToList();

            // If the same view models are already listed in the same order, nothing is done. This
            // avoids a Reset notification that would redraw the bound lists.
            if (prerequisites.SequenceEqual(_prerequisites))
            {
                return;
            }

            // Clear raises Reset, then each Add raises its own notification.
            _prerequisites.Clear();
            foreach (ComponentViewModel prerequisite in prerequisites)
            {
                _prerequisites.Add(prerequisite);
            }
        }
    }
}

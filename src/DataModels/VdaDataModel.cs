/*
 * Holds the VDA wizard's state on top of the shared wizard data. The constructor refills the
 * controller address list from the space-separated ControllerNames preference and rebuilds the
 * site from the FarmGuid preference, so a rerun shows the earlier choices. Most properties keep no
 * field of their own: they read and write InstallerUserPrefs and raise change notification.
 * SiteGuid and IsCloudApplicationType also turn their values into the strings and enum values the
 * preferences hold.
 */
using System;
using System.Collections.ObjectModel;
using Obrotro.MetaInstaller.UI.Controls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;

namespace Obrotro.MetaInstaller.UI.DataModels
{
    /// <summary>
    /// The data model of the VDA (and Remote PC) wizard.
    /// </summary>
    public sealed class VdaDataModel : BaseDataModel
    {
        /// <summary>
        /// Kept apart from ControllerAddresses, so nothing here writes these addresses to the
        /// controller preference.
        /// </summary>
        private readonly ObservableCollection<AddressViewModel> _addressCollection = new ObservableCollection<AddressViewModel>();
        private AddressType _addressType = AddressType.RegistryBasedEntry;
        private AddressType _vdaControllerAddressType = AddressType.RegistryBasedEntry;
        private ActiveDirectoryXdSiteViewModel _siteGuid;

        public VdaDataModel()
        {
            // Null or empty ControllerNames leaves the list empty. Split(' ') keeps empty pieces,
            // so two spaces in a row add an entry whose address is empty.
            if (!string.IsNullOrEmpty(UserPrefs.ControllerNames))
            {
                string[] addresses = UserPrefs.ControllerNames.Split(' ');

                // The base constructor has already hooked CollectionChanged, so each Add rewrites
                // ControllerNames from the entries so far. The loop walks the array split
                // beforehand, so these rewrites do not change what it adds.
                foreach (var address in addresses)
                {
                    // Count is read before the entry is added, which makes positions 1-based. For
                    // example, "ddc1 ddc2" gives ddc1 index 1 and ddc2 index 2.
                    ControllerAddresses.Add(new AddressViewModel()
                    {
                        Address = address,
                        Index = ControllerAddresses.Count + 1
                    });
                }
            }

            Guid farmGuid;
            // A null, empty or malformed FarmGuid fails TryParse and becomes Guid.Empty, so the
            // site view model is always built.
            if (!Guid.TryParse(UserPrefs.FarmGuid, out farmGuid))
            {
                farmGuid = Guid.Empty;
            }

            _siteGuid = new ActiveDirectoryXdSiteViewModel(farmGuid, null);
        }

        /// <summary>
        /// Gets the addresses of the WEM servers or cloud connectors.
        /// </summary>
        public ObservableCollection<AddressViewModel> AddressCollection
        {
            get { return _addressCollection; }
        }

        /// <summary>
        /// Gets or sets the way of finding the controllers chosen on the controller page.
        /// </summary>
        public AddressType AddressType
        {
            get { return _addressType; }
            set { OnPropertyChanged(ref _addressType, value, () => AddressType); }
        }

        /// <summary>
        /// Gets or sets the way of finding the controllers confirmed when leaving the controller page.
        /// </summary>
        public AddressType VDAControllerAddressType
        {
            get { return _vdaControllerAddressType; }
            set { OnPropertyChanged(ref _vdaControllerAddressType, value, () => VDAControllerAddressType); }
        }

        /// <summary>
        /// Gets or sets the Active Directory site of the controllers; it is kept in <see cref="InstallerUserPrefs.FarmGuid"/>.
        /// </summary>
        public ActiveDirectoryXdSiteViewModel SiteGuid
        {
            get
            {
                return _siteGuid;
            }

            set
            {
                // The preference is written after the notification; for a null site or an empty
                // Guid it is cleared to an empty string. Any other Guid is stored in the default
                // hyphenated form, which the constructor's TryParse reads back on the next run.
                OnPropertyChanged(ref _siteGuid, value, () => SiteGuid);
                UserPrefs.FarmGuid = value == null || value.Guid == Guid.Empty ? string.Empty : value.Guid.ToString();
            }
        }

        /// <summary>
        /// Like the properties below it, this keeps no field. The setter hands OnPropertyChanged
        /// the preference to write, and the getter reads that preference back.
        /// </summary>
        public VdaEnvironment Environment
        {
            get { return UserPrefs.VdaEnvironmentMode; }
            set { OnPropertyChanged(() => UserPrefs.VdaEnvironmentMode, value, () => Environment); }
        }

        public int? WcfPort
        {
            get { return UserPrefs.WcfPort; }
            set { OnPropertyChanged(() => UserPrefs.WcfPort, value, () => WcfPort); }
        }

        public bool ConfigureRemoteAssistance
        {
            get { return UserPrefs.InstallRemoteAssistance; }
            set { OnPropertyChanged(() => UserPrefs.InstallRemoteAssistance, value, () => ConfigureRemoteAssistance); }
        }

        public bool ConfigureScreenSharingPorts
        {
            get { return UserPrefs.ConfigureScreenSharingPorts; }
            set { OnPropertyChanged(() => UserPrefs.ConfigureScreenSharingPorts, value, () => ConfigureScreenSharingPorts); }
        }

        public bool ConfigureUdpPorts
        {
            get { return UserPrefs.ConfigureUdpPorts; }
            set { OnPropertyChanged(() => UserPrefs.ConfigureUdpPorts, value, () => ConfigureUdpPorts); }
        }

        public bool EnableUpl
        {
            get { return UserPrefs.EnableUpl; }
            set { OnPropertyChanged(() => UserPrefs.EnableUpl, value, () => EnableUpl); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the VDA is installed for the cloud service.
        /// </summary>
        public bool IsCloudApplicationType
        {
            get
            {
                return UserPrefs.ApplicationType == MetaInstallerApplication.MetainstallerApplicationType.CloudVda;
            }

            set
            {
                // Returning when unchanged avoids a needless notification. It also keeps a false
                // assignment from overwriting an ApplicationType that is already something other
                // than CloudVda.
                if (value == IsCloudApplicationType)
                {
                    return;
                }

                // Clearing the flag sets ApplicationType to
                // MetaInstallerApplication.ApplicationType instead of restoring whatever value it
                // held before.
                UserPrefs.ApplicationType = value
                    ? MetaInstallerApplication.MetainstallerApplicationType.CloudVda
                    : MetaInstallerApplication.ApplicationType;
                // The value lives in the preferences, not in a field, so only the notification is
                // raised here.
                OnPropertyChanged(() => IsCloudApplicationType);
            }
        }

        public bool SelectAppVComponent
        {
            get { return UserPrefs.OptionalComponentAPPvComponent; }
            set { OnPropertyChanged(() => UserPrefs.OptionalComponentAPPvComponent, value, () => SelectAppVComponent); }
        }

        public bool SelectCtxBackupComponent
        {
            get { return UserPrefs.OptionalComponentCtxBackup; }
            set { OnPropertyChanged(() => UserPrefs.OptionalComponentCtxBackup, value, () => SelectCtxBackupComponent); }
        }

        public bool SelectMcsIoComponent
        {
            get { return UserPrefs.OptionalComponentMcsIoComponent; }
            set { OnPropertyChanged(() => UserPrefs.OptionalComponentMcsIoComponent, value, () => SelectMcsIoComponent); }
        }

        public bool SelectOptionalVdaUpgradeAgentComponent
        {
            get { return UserPrefs.OptionalComponentVdaUpgradeAgentComponent; }
            set { OnPropertyChanged(() => UserPrefs.OptionalComponentVdaUpgradeAgentComponent, value, () => SelectOptionalVdaUpgradeAgentComponent); }
        }

        public bool SelectUplComponent
        {
            get { return UserPrefs.OptionalComponentUplComponent; }
            set { OnPropertyChanged(() => UserPrefs.OptionalComponentUplComponent, value, () => SelectUplComponent); }
        }

        public bool SelectUpmComponent
        {
            get { return UserPrefs.OptionalComponentUpmComponent; }
            set { OnPropertyChanged(() => UserPrefs.OptionalComponentUpmComponent, value, () => SelectUpmComponent); }
        }

        public bool SelectUpmVdaPluginComponent
        {
            get { return UserPrefs.OptionalComponentUpmVdaPluginComponent; }
            set { OnPropertyChanged(() => UserPrefs.OptionalComponentUpmVdaPluginComponent, value, () => SelectUpmVdaPluginComponent); }
        }

        public bool SelectRendezvousV2Component
        {
            get { return UserPrefs.OptionalComponentRendezvousV2; }
            set { OnPropertyChanged(() => UserPrefs.OptionalComponentRendezvousV2, value, () => SelectRendezvousV2Component); }
        }
    }
}

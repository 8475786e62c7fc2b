/*
 * Holds the server page choices backed by UserPrefs and works out whether telemetry can be
 * configured. The constructor turns the space-separated ControllerNames preference into numbered
 * address entries. UpdateComponentDependencies must run once the broker component view model can
 * be found: it caches that view model, sets CeipConfigure, and registers a handler that recomputes
 * CeipConfigure whenever the broker's IsSelected changes.
 */
using System;
using static Obrotro.MetaInstaller.InstallationEnvironment;
using Obrotro.MetaInstaller.Server.ComponentGroups;
using Obrotro.MetaInstaller.UI.Controls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.DataModels
{
    public sealed class ServerDataModel : BaseDataModel
    {
        /// <summary>
        /// Null until UpdateComponentDependencies runs, which is why CeipConfigureUpdate checks it
        /// before reading IsSelected.
        /// </summary>
        private ComponentGroupViewModel Broker { get; set; }
        private bool _ceipCanConfigure;

        public ServerDataModel()
        {
            if (!string.IsNullOrEmpty(UserPrefs.ControllerNames))
            {
                // Splitting on a single space means two spaces in a row produce an empty address
                // entry.
                string[] addresses = UserPrefs.ControllerNames.Split(' ');

                foreach (var address in addresses)
                {
                    // Indexes are 1-based and follow input order: for "a b", a gets Index 1 and b
                    // gets Index 2.
                    ControllerAddresses.Add(new AddressViewModel()
                    {
                        Address = address,
                        Index = ControllerAddresses.Count + 1
                    });
                }
            }
        }

        public void UpdateComponentDependencies()
        {
            Broker = GetComponentViewModel<BrokerServicesComponentGroup>();
            _ceipCanConfigure = TelemetryHelper.CallHomeCanBeConfigured();
            CeipConfigureUpdate();

            RegisterOnPropertyChangedHandler(() => Broker.IsSelected, CeipConfigureUpdate);
        }

        private void CeipConfigureUpdate()
        {
            _ceipCanConfigure = TelemetryHelper.CallHomeCanBeConfigured();
            // CeipConfigure is true only when the broker was found, is selected and telemetry
            // reports it can be configured; the telemetry check runs again on every call.
            CeipConfigure = (Broker != null && Broker.IsSelected && _ceipCanConfigure);
        }

        public bool InstallSql
        {
            get
            {
                return UserPrefs.InstallSqlServer;
            }
            set
            {
                //DisplayResumedSelections and SelectAllSelectedComponents fire property changed events which cause this to be set to false.
                if (!UserPrefs.InstallationResuming)
                {
                    OnPropertyChanged(() => UserPrefs.InstallSqlServer, value, () => InstallSql);
                }
            }
        }

        public bool InstallRemoteAssistance
        {
            get
            {
                return UserPrefs.InstallRemoteAssistance;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.InstallRemoteAssistance, value, () => InstallRemoteAssistance);
            }
        }

        public bool InstallMonitorNewFeatures
        {
            get
            {
                return UserPrefs.InstallMonitorNewFeatures;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.InstallMonitorNewFeatures, value, () => InstallMonitorNewFeatures);
            }
        }
    }
}

/*
 * Holds the wizard state for the SR components: install selections, database and failover names,
 * SQL credentials, and logging and agent settings. Most properties pass straight through to a
 * UserPrefs field, read directly and written through OnPropertyChanged under the property's own
 * name. Some property names differ from their backing field, such as InstallSRServerServer backed
 * by InstallSRServer. The two option collections and the SecureString password live only on this
 * instance.
 */
using System.Collections.ObjectModel;
using System.Security;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.DataModels
{
    public sealed class SRDataModel : BaseDataModel
    {
        /// <summary>
        /// Created empty in the constructor and never replaced, so bindings to LoggingConfigOptions
        /// stay attached to the same collection while callers change its items in place.
        /// </summary>
        private readonly ObservableCollection<OptionViewModel> _loggingConfigOptions;
        /// <summary>
        /// Has the same lifetime as the logging options: one collection per instance, whose items
        /// are changed in place.
        /// </summary>
        private readonly ObservableCollection<OptionViewModel> _agentConfigOptions;
        /// <summary>
        /// Kept only in memory on this instance; unlike SRSQLPassword it is neither encrypted nor
        /// written to UserPrefs, and it starts as null.
        /// </summary>
        private SecureString _SQLSecurePassword;

        public SRDataModel()
        {
            _loggingConfigOptions = new ObservableCollection<OptionViewModel>();
            _agentConfigOptions = new ObservableCollection<OptionViewModel>();
        }

        public ObservableCollection<OptionViewModel> LoggingConfigOptions
        {
            get
            {
                return _loggingConfigOptions;
            }
        }

        public ObservableCollection<OptionViewModel> AgentConfigOptions
        {
            get
            {
                return _agentConfigOptions;
            }
        }

        /// <summary>
        /// A plain field accessor with no OnPropertyChanged call, so replacing the password does
        /// not raise a change notification.
        /// </summary>
        public SecureString SQLSecurePassword
        {
            get
            {
                return _SQLSecurePassword;
            }
            set
            {
                _SQLSecurePassword = value;
            }
        }

        /// <summary>
        /// Backed by UserPrefs.InstallSRPolicyConsole; the name passed to OnPropertyChanged is this
        /// property's name, not the UserPrefs field's.
        /// </summary>
        public bool InstallSRServerPolicyConsole
        {
            get
            {
                return UserPrefs.InstallSRPolicyConsole;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.InstallSRPolicyConsole, value, () => InstallSRServerPolicyConsole);
            }
        }

        public bool InstallSRServerServer
        {
            get
            {
                return UserPrefs.InstallSRServer;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.InstallSRServer, value, () => InstallSRServerServer);
            }
        }

        public bool InstallSRServerLogging
        {
            get
            {
                return UserPrefs.InstallSRLogging;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.InstallSRLogging, value, () => InstallSRServerLogging);
            }
        }

        public bool InstallSRServerDatabase
        {
            get
            {
                return UserPrefs.InstallSRDatabase;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.InstallSRDatabase, value, () => InstallSRServerDatabase);
            }
        }

        /// <summary>
        /// The instance, database and failover partner names are stored exactly as given, with no
        /// trimming or validation in this class.
        /// </summary>
        public string SRDatabaseInstanceName
        {
            get
            {
                return UserPrefs.SRDatabaseInstanceName;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.SRDatabaseInstanceName, value, () => SRDatabaseInstanceName);
            }
        }

        public string SRDatabaseName
        {
            get
            {
                return UserPrefs.SRDatabaseName;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.SRDatabaseName, value, () => SRDatabaseName);
            }
        }

        public string SRDatabaseFailoverPartner
        {
            get
            {
                return UserPrefs.SRDatabaseFailoverPartner;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.SRDatabaseFailoverPartner, value, () => SRDatabaseFailoverPartner);
            }
        }

        /// <summary>
        /// Stored as a plain flag; nothing in this class clears SRSQLUserName or SRSQLPassword when
        /// it is turned off.
        /// </summary>
        public bool EnableSQLServerAuthentication
        {
            get
            {
                return UserPrefs.EnableSQLServerAuthentication;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.EnableSQLServerAuthentication, value, () => EnableSQLServerAuthentication);
            }
        }

        public string SRSQLUserName
        {
            get
            {
                return UserPrefs.SRSQLUserName;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.SRSQLUserName, value, () => SRSQLUserName);
            }
        }

        /// <summary>
        /// UserPrefs holds only the encrypted form, so the getter runs CoreUtilities.Decrypt on
        /// every read and rebuilds the plain text each time.
        /// </summary>
        public string SRSQLPassword
        {
            get
            {
                return CoreUtilities.Decrypt(UserPrefs.SRSQLPassword);
            }
            set
            {
                // Encryption happens before the call, so UserPrefs receives the output of
                // CoreUtilities.Encrypt rather than the typed text.
                OnPropertyChanged(() => UserPrefs.SRSQLPassword, CoreUtilities.Encrypt(value), () => SRSQLPassword);
            }
        }

        public string SRLoggingDatabaseName
        {
            get
            {
                return UserPrefs.SRLoggingDatabaseName;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.SRLoggingDatabaseName, value, () => SRLoggingDatabaseName);
            }
        }

        public string SRLoggingDatabaseFailoverPartner
        {
            get
            {
                return UserPrefs.SRLoggingDatabaseFailoverPartner;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.SRLoggingDatabaseFailoverPartner, value, () => SRLoggingDatabaseFailoverPartner);
            }
        }

        /// <summary>
        /// EnableSRLogging and EnableForcedSRLogging are independent flags; this class does not
        /// make either depend on the other.
        /// </summary>
        public bool EnableSRLogging
        {
            get
            {
                return UserPrefs.EnableSRLogging;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.EnableSRLogging, value, () => EnableSRLogging);
            }
        }

        public bool EnableForcedSRLogging
        {
            get
            {
                return UserPrefs.EnableForcedSRLogging;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.EnableForcedSRLogging, value, () => EnableForcedSRLogging);
            }
        }

        /// <summary>
        /// The agent's server name, protocol and port are stored as separate strings and are not
        /// combined into an address here.
        /// </summary>
        public string SRServerNameForAgent
        {
            get
            {
                return UserPrefs.SRServerNameForAgent;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.SRServerNameForAgent, value, () => SRServerNameForAgent);
            }
        }

        public string SRProtocolForAgent
        {
            get
            {
                return UserPrefs.SRProtocolForAgent;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.SRProtocolForAgent, value, () => SRProtocolForAgent);
            }
        }

        /// <summary>
        /// The port is kept as a string, so no numeric or range check happens here, unlike the
        /// nullable integer connector port.
        /// </summary>
        public string SRPortForAgent
        {
            get
            {
                return UserPrefs.SRPortForAgent;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.SRPortForAgent, value, () => SRPortForAgent);
            }
        }

        /// <summary>
        /// Stored as given; this flag is not tied to the agent server, protocol or port values in
        /// this class.
        /// </summary>
        public bool EnableSRAzureADSupportForAgent
        {
            get
            {
                return UserPrefs.EnableSRAzureADSupportForAgent;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.EnableSRAzureADSupportForAgent, value, () => EnableSRAzureADSupportForAgent);
            }
        }
    }
}

/*
 * Drives the autorun launcher window. For each product tile it works out whether the tile can be
 * clicked, what title and description it shows, and whether a column header switches to its
 * upgrade text, then starts the chosen setup program and closes. The constructor creates one
 * SimpleParameterCommand per tile, each with a CanExecute that returns that tile's Enabled
 * property. It then starts a BackgroundWorker that builds InstallationManager and component-group
 * objects, caches their install states and runs the DetectPreinstalled* methods in a fixed order,
 * because later detectors read _serverUpgrading and the controller-upgrade flag set before them. A
 * click runs a handler that either opens OsRemovalLink for the OS versions it lists, or sets the
 * tile's Launching flag and calls an abstract Launch method. LaunchAppAndClose and DisableSpinners
 * are the helpers for starting a setup process, waiting on a lock file, raising Closing, or
 * restoring the window after a failure.
 */
using System;
using System.Windows;
using Obrotro.MetaInstaller;
using Obrotro.MetaInstaller.PrintServer.ComponentGroups;
using Obrotro.MetaInstaller.PrintServer.Components;
using Obrotro.MetaInstaller.Server.ComponentGroups;
using Obrotro.MetaInstaller.Server.Components;
using Obrotro.MetaInstaller.SPA.ComponentGroups;
using Obrotro.MetaInstaller.SRComponents.ComponentGroups;
using Obrotro.MetaInstaller.UI.Common;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Common.Controls;
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.UserCredential.Components;
using Obrotro.MetaInstaller.UserCredentialComponents.ComponentGroups;
using Obrotro.MetaInstaller.Vda.ComponentGroups;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// Defines an abstract class to detect the installable features 
    /// that are available on the DVD or network share based on version installed.
    /// </summary>
    public abstract class AutoRunWindowViewModel : BaseViewModel, IAutoRunRequestHandler
    {
        #region Launch constants
        /// <summary>
        /// Both setup file names are looked up in the directory of the running assembly.
        /// DetectPreinstalledServerFeatures and DetectPreinstalledVdaFeatures treat the matching
        /// file's presence as a precondition for their tiles and show the media-not-found
        /// description when it is absent. LaunchAppAndClose resolves relative app names against
        /// that same directory.
        /// </summary>
        private const string XenDesktopServerSetup = "XenDesktopServerSetup.exe";
        private const string XenDesktopVdaSetup = "XenDesktopVdaSetup.exe";
        /// <summary>
        /// Each command handler opens this page through Process.Start instead of launching an
        /// installer when the current OS is one the handler rejects. A failure to open it is only
        /// written to the trace log, and the tile is left idle without a spinner.
        /// </summary>
        private const string OsRemovalLink = "https://docs.example/en-us/virtual-apps-desktops/2402-ltsr/system-requirements";
        #endregion

        #region controller tile properties

        /// <summary>
        /// Controller tile state. DetectPreinstalledServerFeatures fills all three fields, and
        /// DdcInstallationEnabled is also the value InstallServerCommandCanExecute returns, so
        /// these fields decide whether the server command can fire at all.
        /// </summary>
        private bool _ddcInstallationEnabled;
        private string _ddcInstallationDescription;
        private string _ddcInstallationTitle;
        
        #endregion

        #region VDA tile properties
        /// <summary>
        /// Workstation VDA tile state, filled by the first half of DetectPreinstalledVdaFeatures.
        /// Several OS cases there leave the tile enabled with a warning text, and
        /// InstallVdaCommandHandler then opens OsRemovalLink rather than launching.
        /// </summary>
        private bool _vdaInstallationEnabled;
        private string _vdaInstallationDescription;
        private string _vdaInstallationTitle;

        /// <summary>
        /// Server VDA tile state, filled by the second half of DetectPreinstalledVdaFeatures. The
        /// title text also depends on CoreUtilities.IsAppServerClientCapable, and
        /// InstallVdaForServerCommandCanExecute returns the Enabled value.
        /// </summary>
        private bool _vdaForServerInstallationEnabled;
        private string _vdaForServerInstallationDescription;
        private string _vdaForServerInstallationTitle;
        #endregion

        #region desktop studio tile properties
        /// <summary>
        /// These desktop-studio fields back the ObrotroStudioInstallation* properties; no property
        /// in the class has DesktopStudio in its name. DetectPreinstalledConsoleFeatures is the
        /// only code that sets them, and the command handler pair for this tile is the one named
        /// InstallDesktopStudio.
        /// </summary>
        private bool _desktopStudioInstallationEnabled;
        private string _desktopStudioInstallationDescription;
        private string _desktopStudioInstallationTitle;
        #endregion

        #region Print server tile properties
        /// <summary>
        /// Print server tile state. DetectPreinstalledPrintServerFeatures sets an initial Enabled
        /// value from CanInstallOnThisMachine and may overwrite it several times as version and OS
        /// checks run.
        /// </summary>
        private bool _printServerInstallationEnabled;
        private string _printServerInstallationTitle;
        private string _printServerInstallationDescription;
        #endregion

        #region User credential tile properties
        /// <summary>
        /// User credential tile state, filled by DetectPreinstalledObrotroUserCredentialFeatures.
        /// The Enabled flag gates InstallUserCredentialCommand.
        /// </summary>
        private string _userCredentialInstallationTitle;
        private string _userCredentialInstallationDescription;
        private bool _userCredentialInstallationEnabled;
        #endregion

        #region SPA tile properties
        /// <summary>
        /// SPA tile state. DetectPreinstalledObrotroSPAFeatures fills it after checking domain
        /// membership, so a machine outside a domain always ends with a disabled tile.
        /// </summary>
        private string _SPAInstallationTitle;
        private string _SPAInstallationDescription;
        private bool _SPAInstallationEnabled;
        #endregion
        
        #region SR tile properties
        /// <summary>
        /// SR tile state. DetectPreinstalledObrotroSRFeatures leaves Enabled true in every path
        /// except when a newer version is detected, so the description carries most of the result.
        /// </summary>
        private string _SRInstallationTitle;
        private string _SRInstallationDescription;
        private bool _SRInstallationEnabled;
        #endregion

        #region ObrotroWebStudio tile properties

        /// <summary>
        /// Web studio tile state, filled by DetectPreinstalledObrotroWebStudioFeatures from the
        /// cached web studio group state.
        /// </summary>
        private bool _obrotroWebStudioInstallationEnabled;
        private string _obrotroWebStudioInstallationDescription;
        private string _obrotroWebStudioInstallationTitle;
        #endregion

        #region ObrotroDirector tile properties
        /// <summary>
        /// Director tile state, filled by DetectPreinstalledObrotroDirectorFeatures from the cached
        /// dmc group state.
        /// </summary>
        private bool _obrotroDirectorInstallationEnabled;
        private string _obrotroDirectorInstallationDescription;
        private string _obrotroDirectorInstallationTitle;
        #endregion

        #region ObrotroLicenseServer tile properties
        /// <summary>
        /// License server tile state. DetectPreinstalledObrotroLicenseServerFeatures builds its own
        /// group for these values instead of using the cached one.
        /// </summary>
        private bool _obrotroLicenseServerInstallationEnabled;
        private string _obrotroLicenseServerInstallationTitle;
        private string _obrotroLicenseServerInstallationDescription;
        #endregion

        #region ObrotroStoreFront tile properties
        /// <summary>
        /// StoreFront tile state, filled by DetectPreinstalledObrotroStoreFrontFeatures. It is the
        /// only server-side tile that offers an upgrade as an enabled tile.
        /// </summary>
        private bool _obrotroStoreFrontInstallationEnabled;
        private string _obrotroStoreFrontInstallationTitle;
        private string _obrotroStoreFrontInstallationDescription;
        #endregion

        #region Wem agent tile properties
        /// <summary>
        /// Agent tile state. DetectPreinstalledWemAgentFeatures compares the installed MSI version
        /// with a version file on the media to fill it.
        /// </summary>
        private bool _wemAgentInstallationEnabled;
        private string _wemAgentInstallationTitle; 
        private string _wemAgentInstallationDescription;
        #endregion

        /// <summary>
        /// Backs AutoRunReady. It stays false until the constructor's detection worker completes;
        /// the completion handler then assigns true through the property, which also invokes
        /// AutoRunReadyEventHandler.
        /// </summary>
        private bool _autoRunReady;

        /// <summary>
        /// notifies that whether user clicked cancel or completed the flow in the launched windows
        /// </summary>
        public event Action<bool> AutoRunReadyEventHandler;

        #region controller launching flag

        /// <summary>
        /// Each tile has one launching flag. Its command handler sets it true just before calling
        /// the tile's Launch method, and DisableSpinners clears all of them together; nothing else
        /// in the class sets them back to false.
        /// </summary>
        private bool _ddcInstallationLaunching;
        
        #endregion
        #region print server launching flag
        private bool _printServerInstallationLaunching;
        #endregion
        #region user credential launching flag
        private bool _userCredentialInstallationLaunching;
        #endregion
        #region SPA launching flag
        private bool _SPAInstallationLaunching;
        #endregion
        #region SR tile launching flag
        private bool _SRInstallationLaunching;
        #endregion
        #region VDA launching flag
        private bool _vdaInstallationLaunching;
        #endregion
        #region VDA for server launching flag
        private bool _vdaForServerInstallationLaunching;
        #endregion
        #region desktop studio launching flag
        /// <summary>
        /// Pairs with the _desktopStudio* fields above; together they back the
        /// ObrotroStudioInstallation* properties.
        /// </summary>
        private bool _obrotroStudioInstallationLaunching;
        
        #endregion
        #region ObrotroWebStudio launching flag
        private bool _obrotroWebStudioInstallationLaunching;
        #endregion
        #region ObrotroDirector launching flag
        private bool _obrotroDirectorInstallationLaunching;
        #endregion
        #region ObrotroLicenseServer launching flag
        private bool _obrotroLicenseServerInstallationLaunching;
        #endregion
        #region ObrotroStoreFront launching flag
        private bool _obrotroStoreFrontInstallationLaunching;
        #endregion
        #region Wem agent launching flag
        private bool _wemAgentInstallationLaunching;
        #endregion

        #region installation managers and component groups
        /// <summary>
        /// One manager per product. The constructor worker creates _serverManager, _vdaManager,
        /// _printManager, _userCredentialManager and _SRManager before any detector runs. The
        /// detectors then look up components through GetComponent, so they need these fields to be
        /// set.
        /// </summary>
        private InstallationManager _serverManager;
        private InstallationManager _vdaManager;
        private InstallationManager _printManager;
        private InstallationManager _userCredentialManager;
        private InstallationManager _SPAManager;
        private InstallationManager _SRManager;

        /// <summary>
        /// Groups built on _serverManager by the constructor worker. Their
        /// InstallationStatus(false) results are cached in the matching *State fields. The
        /// Director, web studio, console and SPA detectors reuse these instances for
        /// CanInstallOnThisMachine, while the license-server and StoreFront detectors build their
        /// own groups.
        /// </summary>
        private IInstallableComponentGroup brokerServicesComponentGroup;
        private IInstallableComponentGroup managementConsoleComponentGroup;
        private IInstallableComponentGroup webStudioComponentGroup;
        private IInstallableComponentGroup dmcComponentGroup;
        private IInstallableComponentGroup licenseServerComponentGroup;
        private IInstallableComponentGroup spaComponentGroup;
        #endregion

        /// <summary>
        /// Launches DDC installation
        /// </summary>
        public abstract void LaunchServerInstallation();

        /// <summary>
        /// Launches VDA installation
        /// </summary>
        public abstract void LaunchVdaInstallation();

        /// <summary>
        /// Launches VDA for server installation
        /// </summary>
        public abstract void LaunchVdaForServersInstallation();

        /// <summary>
        /// Launches Obrotro Studio installation
        /// </summary>
        public abstract void LaunchObrotroStudioInstallation();

        /// <summary>
        /// Launches Obrotro Web Studio installation
        /// </summary>
        public abstract void LaunchObrotroWebStudioInstallation();

        /// <summary>
        /// Launches Print Server Installation
        /// </summary>
        public abstract void LaunchPrintServerInstallation();

        
       
        /// <summary>
        /// Launches User Credential Service Installation
        /// </summary>
        public abstract void LaunchUserCredentialInstallation();

        
        /// <summary>
        /// Launches SPA Installation
        /// </summary>
        public abstract void LaunchSPAInstallation();

        /// <summary>
        /// Launches SR installation
        /// </summary>
        public abstract void LaunchSRInstallation();

        /// <summary>
        /// Launches Connector installation
        /// </summary>
        public abstract void LaunchConnectorInstallation();
        
        /// <summary>
        /// Launches ObrotroDirector installation
        /// </summary>
        public abstract void LaunchObrotroDirectorInstallation();

        /// <summary>
        /// Launches Obrotro License Server installation
        /// </summary>
        public abstract void LaunchObrotroLicenseServerInstallation();

        /// <summary>
        /// Launches ObrotroStoreFront installation
        /// </summary>
        public abstract void LaunchObrotroStoreFrontInstallation();

        /// <summary>
        /// Launches Wem agent installation
        /// </summary>
        public abstract void LaunchWemAgentInstallation();

        /// <summary>
        /// var used to control the visibility of the window
        /// </summary>
        private Visibility _visibility = Visibility.Hidden;

        /// <summary>
        /// Indicates whether the view is visible
        /// </summary>
        /// <value><c>Visible</c> if the specified value; otherwise, <c>Hidden</c>.</value>
        public Visibility Visible
        {
            get
            {
                return this._visibility;
            }
            set
            {
                // Visible starts as Hidden from the field initializer. No code in this class
                // assigns it, so any change comes through the public setter, which raises the
                // change through OnPropertyChanged.
                this.OnPropertyChanged(ref this._visibility, value, () => this.Visible);
            }
        }

        #region server upgrade flag
        /// <summary>
        /// Backing field for Upgrade. DetectPreinstalledServerFeatures writes it directly: true
        /// when the server meta-installer reports that some version is installed while
        /// AlreadyInstalled is false. The Director, web studio, console, SPA and license-server
        /// detectors read it later to block separate installs while a controller upgrade is
        /// pending.
        /// </summary>
        private bool _serverUpgrading;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is upgrade.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is upgrade; otherwise, <c>false</c>.
        /// </value>
        public bool Upgrade
        {
            get
            {
                return _serverUpgrading;
            }
            set
            {
                this.OnPropertyChanged(ref this._serverUpgrading, value, () => this.Upgrade);
            }
        }
        #endregion

        #region set enabled variable, set to false when launching
        /// <summary>
        /// Gates the whole window. The constructor sets it true, LaunchAppAndClose sets it false
        /// before starting a setup program, and DisableSpinners sets it true again when a launch
        /// does not start or throws.
        /// </summary>
        private bool _isEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._isEnabled, value, () => this.IsEnabled);
            }
        }
        #endregion

        #region column headers

        /// <summary>
        /// The headers start with the plain texts set in the constructor.
        /// DetectPreinstalledServerFeatures may switch ServersHeader to its upgrade text, and
        /// either VDA branch of DetectPreinstalledVdaFeatures may switch WorkstationsHeader. Only
        /// the constructor sets ExtendHeader.
        /// </summary>
        private string _serversHeader;
        private string _workstationsHeader;
        private string _extendHeader;


        public string ServersHeader
        {
            get
            {
                return _serversHeader;
            }
            set
            {
                this.OnPropertyChanged(ref _serversHeader, value, () => this.ServersHeader);
            }
        }
        public string WorkstationsHeader
        {
            get
            {
                return _workstationsHeader;
            }
            set
            {
                this.OnPropertyChanged(ref _workstationsHeader, value, () => this.WorkstationsHeader);
            }
        }

        public string ExtendHeader
        {
            get
            {
                return _extendHeader;
            }
            set
            {
                this.OnPropertyChanged(ref this._extendHeader, value, () => this.ExtendHeader);
            }
        }
        #endregion

        #region Print server installation status controls

        /// <summary>
        /// InstallPrintServerCommandCanExecute returns this value. A server OS can leave it true
        /// even when the print group cannot install, so a click still reaches the handler, which
        /// picks between OsRemovalLink and launching.
        /// </summary>
        public bool PrintServerInstallationEnabled
        {
            get
            {
                return _printServerInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._printServerInstallationEnabled, value, () => this.PrintServerInstallationEnabled);
            }
        }

        /// <summary>
        /// Set true by InstallPrintServerCommandHandler just before LaunchPrintServerInstallation;
        /// cleared only by DisableSpinners.
        /// </summary>
        public bool PrintServerInstallationLaunching
        {
            get
            {
                return _printServerInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._printServerInstallationLaunching, value, () => this.PrintServerInstallationLaunching);
            }
        }

        /// <summary>
        /// Empty when nothing is installed and the tile is installable. Otherwise it holds one of
        /// the modify, upgrade, newer-version, unsupported-OS or invalid-OS texts chosen by
        /// DetectPreinstalledPrintServerFeatures.
        /// </summary>
        public string PrintServerInstallationDescription
        {
            get
            {
                return _printServerInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._printServerInstallationDescription, value, () => this.PrintServerInstallationDescription);
            }
        }

        public string PrintServerInstallationTitle
        {
            get
            {
                return _printServerInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._printServerInstallationTitle, value, () => this.PrintServerInstallationTitle);
            }
        }
        #endregion

        #region User Credential detection method results

        /// <summary>
        /// Title and description are set only by DetectPreinstalledObrotroUserCredentialFeatures.
        /// The description is empty for a fresh install on a supported machine.
        /// </summary>
        public string UserCredentialInstallationTitle
        {
            get
            {
                return _userCredentialInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._userCredentialInstallationTitle, value, () => this.UserCredentialInstallationTitle);
            }
        }
        public string UserCredentialInstallationDescription
        {
            get
            {
                return _userCredentialInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._userCredentialInstallationDescription, value, () => this.UserCredentialInstallationDescription);
            }
        }

        
        /// <summary>
        /// Returned by InstallUserCredentialCommandCanExecute. It is left true with the unsupported
        /// message on a server OS whose user credential group cannot install, so the handler's OS
        /// list decides what a click does.
        /// </summary>
        public bool UserCredentialInstallationEnabled
        {
            get
            {
                return _userCredentialInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._userCredentialInstallationEnabled, value, () => this.UserCredentialInstallationEnabled);
            }
        }

        
        /// <summary>
        /// Set by InstallUserCredentialCommandHandler just before LaunchUserCredentialInstallation;
        /// cleared by DisableSpinners.
        /// </summary>
        public bool UserCredentialInstallationLaunching
        {
            get
            {
                return _userCredentialInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._userCredentialInstallationLaunching, value, () => this.UserCredentialInstallationLaunching);
            }
        }

        
        #endregion

        #region SPA detection method results

        /// <summary>
        /// Cached InstallationStatus(false) of the SPA broker group. It is filled once by the
        /// constructor worker before any detector runs and is also one of the six states behind
        /// IsAnyControllerComponentGroupUpgradeable.
        /// </summary>
        private InstallState _spaComponentGroupState;

        
        /// <summary>
        /// Read-only: the only assignment is in the constructor worker, so the value reflects the
        /// machine at startup.
        /// </summary>
        public InstallState SPAComponentGroupState
        {
            get
            {
                return this._spaComponentGroupState;
            }
        }

        /// <summary>
        /// Set by DetectPreinstalledObrotroSPAFeatures before the domain check, so the tile has a
        /// title even when it ends up disabled.
        /// </summary>
        public string SPAInstallationTitle
        {
            get
            {
                return _SPAInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._SPAInstallationTitle, value, () => this.SPAInstallationTitle);
            }
        }
        /// <summary>
        /// On a domain controller the SPA detector returns without setting this, so it keeps
        /// whatever value it held before, initially null.
        /// </summary>
        public string SPAInstallationDescription
        {
            get
            {
                return _SPAInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._SPAInstallationDescription, value, () => this.SPAInstallationDescription);
            }
        }

        
        /// <summary>
        /// Returned by InstallSPACommandCanExecute. The SPA detector turns it on only for a
        /// domain-joined server OS with an installable, not-yet-installed SPA and no server
        /// product, or for an SPA-only upgrade, or with the unsupported message.
        /// </summary>
        public bool SPAInstallationEnabled
        {
            get
            {
                return _SPAInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._SPAInstallationEnabled, value, () => this.SPAInstallationEnabled);
            }
        }

        
        /// <summary>
        /// Set by InstallSPACommandHandler before LaunchSPAInstallation; cleared by
        /// DisableSpinners.
        /// </summary>
        public bool SPAInstallationLaunching
        {
            get
            {
                return _SPAInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._SPAInstallationLaunching, value, () => this.SPAInstallationLaunching);
            }
        }

        #endregion

        #region SR detection method results

        /// <summary>
        /// SR title and description come from DetectPreinstalledObrotroSRFeatures. The description
        /// is empty only when all three SR groups report NotInstalled.
        /// </summary>
        public string SRInstallationTitle
        {
            get
            {
                return _SRInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._SRInstallationTitle, value, () => this.SRInstallationTitle);
            }
        }
        public string SRInstallationDescription
        {
            get
            {
                return _SRInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._SRInstallationDescription, value, () => this.SRInstallationDescription);
            }
        }

        
        /// <summary>
        /// Returned by InstallSRCommandCanExecute. The SR detector leaves it true in every branch
        /// except a newer installed version.
        /// </summary>
        public bool SRInstallationEnabled
        {
            get
            {
                return _SRInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._SRInstallationEnabled, value, () => this.SRInstallationEnabled);
            }
        }

        
        /// <summary>
        /// Set by InstallSRCommandHandler before LaunchSRInstallation; cleared by DisableSpinners.
        /// </summary>
        public bool SRInstallationLaunching
        {
            get
            {
                return _SRInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._SRInstallationLaunching, value, () => this.SRInstallationLaunching);
            }
        }

        #endregion

        #region Controller detection method results
        /// <summary>
        /// Set by InstallServerCommandHandler before LaunchServerInstallation; cleared by
        /// DisableSpinners.
        /// </summary>
        public bool DdcInstallationLaunching
        {
            get
            {
                return _ddcInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref _ddcInstallationLaunching, value, () => this.DdcInstallationLaunching);
            }
        }

        /// <summary>
        /// Returned by InstallServerCommandCanExecute. It is computed in two passes in
        /// DetectPreinstalledServerFeatures: the first decides Enabled, the second picks the
        /// description and may revisit Enabled.
        /// </summary>
        public bool DdcInstallationEnabled
        {
            get
            {
                return _ddcInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._ddcInstallationEnabled, value, () => this.DdcInstallationEnabled);
            }
        }

        /// <summary>
        /// The disabled description follows a fixed priority in DetectPreinstalledServerFeatures.
        /// On an upgrade this description changes together with the title and ServersHeader.
        /// </summary>
        public string DdcInstallationDescription
        {
            get
            {
                return _ddcInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._ddcInstallationDescription, value, () => this.DdcInstallationDescription);
            }
        }

        /// <summary>
        /// Starts as the plain server title; DetectPreinstalledServerFeatures switches it to the
        /// upgrade title only when an upgrade is pending and some controller group is upgradeable.
        /// </summary>
        public string DdcInstallationTitle
        {
            get
            {
                return _ddcInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._ddcInstallationTitle, value, () => this.DdcInstallationTitle); 
            }
        }

        /// <summary>
        /// Cached InstallationStatus(false) of the broker services group, filled in the constructor
        /// worker. The license-server detector also reads it directly when deciding whether an
        /// upgrade blocks installation.
        /// </summary>
        private InstallState _brokerServicesComponentGroupState;

        
        public InstallState BrokerServicesComponentGroupState
        {
            get
            {
                return this._brokerServicesComponentGroupState;
            }
        }

        /// <summary>
        /// True when any of the six cached controller states equals Upgradeable. It is computed in
        /// the worker right after those states and before any detector runs, so every detector
        /// reading it sees the final value.
        /// </summary>
        private bool _isAnyControllerComponentGroupUpgradeable;

        
        /// <summary>
        /// Read-only: only the constructor worker assigns the backing field. The server, Director,
        /// web studio, console and SPA detectors pair it with _serverUpgrading.
        /// </summary>
        public bool IsAnyControllerComponentGroupUpgradeable
        {
            get
            {
                return _isAnyControllerComponentGroupUpgradeable;
            }
        }
        
        #endregion

        #region VDA detection method results
        /// <summary>
        /// Returned by InstallVdaCommandCanExecute. It starts as the conjunction of a VDA
        /// workstation OS, no newer version and the setup file on the media, and some OS cases turn
        /// it back on with a warning.
        /// </summary>
        public bool VdaInstallationEnabled
        {
            get
            {
                return _vdaInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._vdaInstallationEnabled, value, () => this.VdaInstallationEnabled);
            }
        }

        /// <summary>
        /// Set by InstallVdaCommandHandler only on the paths that call LaunchVdaInstallation;
        /// cleared by DisableSpinners.
        /// </summary>
        public bool VdaInstallationLaunching
        {
            get
            {
                return _vdaInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._vdaInstallationLaunching, value, () => this.VdaInstallationLaunching);
            }
        }

        /// <summary>
        /// The description comes from XdsComponentGroup state when the tile is enabled from the
        /// start, otherwise from the newer-version, media and OS checks.
        /// </summary>
        public string VdaInstallationDescription
        {
            get
            {
                return _vdaInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._vdaInstallationDescription, value, () => this.VdaInstallationDescription);
            }
        }

        public string VdaInstallationTitle
        {
            get
            {
                return _vdaInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._vdaInstallationTitle, value, () => this.VdaInstallationTitle);
            }
        }
        #endregion

        
        /// <summary>
        /// Computed on every read from InstallationEnvironment.IsServerOS, not cached. It is always
        /// the opposite of IsServerOS below.
        /// </summary>
        public bool IsWorkstationOS
        {
            get { return !InstallationEnvironment.IsServerOS; }
        }

        #region VDA for server detection method results
        /// <summary>
        /// Returned by InstallVdaForServerCommandCanExecute. A non-server-VDA OS with the setup
        /// file present turns it back on with the unsupported message.
        /// </summary>
        public bool VdaForServerInstallationEnabled
        {
            get
            {
                return _vdaForServerInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._vdaForServerInstallationEnabled, value, () => this.VdaForServerInstallationEnabled);
            }
        }

        /// <summary>
        /// Set by InstallVdaForServerCommandHandler only when CoreUtilities.IsVdaServerOS holds;
        /// cleared by DisableSpinners.
        /// </summary>
        public bool VdaForServerInstallationLaunching
        {
            get
            {
                return _vdaForServerInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._vdaForServerInstallationLaunching, value, () => this.VdaForServerInstallationLaunching);
            }
        }

        /// <summary>
        /// When enabled, the description depends on both the RdsComponentGroup state and
        /// CoreUtilities.IsAppServerClientCapable, giving six possible texts.
        /// </summary>
        public string VdaForServerInstallationDescription
        {
            get
            {
                return _vdaForServerInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._vdaForServerInstallationDescription, value, () => this.VdaForServerInstallationDescription);
            }
        }

        public string VdaForServerInstallationTitle
        {
            get
            {
                return _vdaForServerInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._vdaForServerInstallationTitle, value, () => this.VdaForServerInstallationTitle);
            }
        }
        #endregion
        
        
        /// <summary>
        /// Reads InstallationEnvironment.IsServerOS directly. The detectors use this value and
        /// CoreUtilities.IsServerOS as separate tests, and a machine where the two disagree gets
        /// the unsupported message on several tiles.
        /// </summary>
        public bool IsServerOS
        {
            get { return InstallationEnvironment.IsServerOS; }
        }

        #region Studio detection method results
        /// <summary>
        /// Backed by _desktopStudioInstallationTitle; DetectPreinstalledConsoleFeatures sets it.
        /// </summary>
        public string ObrotroStudioInstallationTitle
        {
            get
            {
                return _desktopStudioInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._desktopStudioInstallationTitle, value, () => this.ObrotroStudioInstallationTitle);
            }
        }
        

        public string ObrotroStudioInstallationDescription
        {
            get
            {
                return _desktopStudioInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._desktopStudioInstallationDescription, value, () => this.ObrotroStudioInstallationDescription);
            }
        }

        /// <summary>
        /// Returned by InstallDesktopStudioCommandCanExecute. It stays true with the unsupported
        /// message whenever the console group cannot install, on any OS.
        /// </summary>
        public bool ObrotroStudioInstallationEnabled
        {
            get
            {
                return _desktopStudioInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._desktopStudioInstallationEnabled, value, () => this.ObrotroStudioInstallationEnabled);
            }
        }

        /// <summary>
        /// Set by InstallDesktopStudioCommandHandler before LaunchObrotroStudioInstallation;
        /// cleared by DisableSpinners.
        /// </summary>
        public bool ObrotroStudioInstallationLaunching
        {
            get
            {
                return _obrotroStudioInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroStudioInstallationLaunching, value, () => this.ObrotroStudioInstallationLaunching);
            }
        }

        /// <summary>
        /// Cached InstallationStatus(false) of the management console group;
        /// DetectPreinstalledConsoleFeatures switches on this value instead of querying again.
        /// </summary>
        private InstallState _managementConsoleComponentGroupState;

        
        public InstallState ManagementConsoleComponentGroupState
        {
            get
            {
                return this._managementConsoleComponentGroupState;
            }
        }
        #endregion

        #region ObrotroWebStudio detection method results
        
        /// <summary>
        /// Returned by InstallObrotroWebStudioCommandCanExecute. An upgradeable web studio leaves
        /// it false, so the tile only describes the upgrade.
        /// </summary>
        public bool ObrotroWebStudioInstallationEnabled
        {
            get
            {
                return _obrotroWebStudioInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroWebStudioInstallationEnabled, value, () => this.ObrotroWebStudioInstallationEnabled);
            }
        }

        public string ObrotroWebStudioInstallationTitle
        {
            get
            {
                return _obrotroWebStudioInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroWebStudioInstallationTitle, value, () => this.ObrotroWebStudioInstallationTitle);
            }
        }

        public string ObrotroWebStudioInstallationDescription
        {
            get
            {
                return _obrotroWebStudioInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroWebStudioInstallationDescription, value, () => this.ObrotroWebStudioInstallationDescription);
            }
        }

        /// <summary>
        /// Set by InstallObrotroWebStudioCommandHandler before the launch call; cleared by
        /// DisableSpinners.
        /// </summary>
        public bool ObrotroWebStudioInstallationLaunching
        {
            get
            {
                return _obrotroWebStudioInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroWebStudioInstallationLaunching, value, () => this.ObrotroWebStudioInstallationLaunching);
            }
        }

        /// <summary>
        /// Cached InstallationStatus(false) of the web studio group, read by
        /// DetectPreinstalledObrotroWebStudioFeatures and by the license-server upgrade check.
        /// </summary>
        private InstallState _webStudioComponentGroupState;

        
        public InstallState WebStudioComponentGroupState
        {
            get
            {
                return this._webStudioComponentGroupState;
            }
        }
        #endregion

        #region ObrotroDirector detection method results

        
        /// <summary>
        /// Returned by InstallObrotroDirectorCommandCanExecute. The Director detector leaves it
        /// true only for a missing or corrupt installable group with no pending controller upgrade,
        /// or with the unsupported message on a server OS.
        /// </summary>
        public bool ObrotroDirectorInstallationEnabled
        {
            get
            {
                return this._obrotroDirectorInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroDirectorInstallationEnabled, value, () => this.ObrotroDirectorInstallationEnabled);
            }
        }

        public string ObrotroDirectorInstallationTitle
        {
            get
            {
                return this._obrotroDirectorInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroDirectorInstallationTitle, value, () => this.ObrotroDirectorInstallationTitle);
            }
        }

        public string ObrotroDirectorInstallationDescription
        {
            get
            {
                return this._obrotroDirectorInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroDirectorInstallationDescription, value, () => this.ObrotroDirectorInstallationDescription);
            }
        }

        /// <summary>
        /// Set by InstallObrotroDirectorCommandHandler before the launch call; cleared by
        /// DisableSpinners.
        /// </summary>
        public bool ObrotroDirectorInstallationLaunching
        {
            get
            {
                return _obrotroDirectorInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroDirectorInstallationLaunching, value, () => this.ObrotroDirectorInstallationLaunching);
            }
        }

        /// <summary>
        /// Cached InstallationStatus(false) of the dmc group, read by the Director detector and by
        /// the license-server upgrade check.
        /// </summary>
        private InstallState _dmcComponentGroupState;

        
        public InstallState DmcComponentGroupState
        {
            get
            {
                return this._dmcComponentGroupState;
            }
        }
        #endregion

        #region ObrotroLicenseServer detection method results
        
        /// <summary>
        /// Returned by InstallObrotroLicenseServerCommandCanExecute. A supported workstation OS
        /// forces it false before any other check.
        /// </summary>
        public bool ObrotroLicenseServerInstallationEnabled
        {
            get
            {
                return _obrotroLicenseServerInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroLicenseServerInstallationEnabled, value, () => this.ObrotroLicenseServerInstallationEnabled);
            }
        }

        public string ObrotroLicenseServerInstallationTitle
        {
            get
            {
                return _obrotroLicenseServerInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroLicenseServerInstallationTitle, value, () => this.ObrotroLicenseServerInstallationTitle);
            }
        }

        
        public string ObrotroLicenseServerInstallationDescription
        {
            get
            {
                return _obrotroLicenseServerInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroLicenseServerInstallationDescription, value, () => this.ObrotroLicenseServerInstallationDescription);
            }
        }

        
        /// <summary>
        /// Set by InstallObrotroLicenseServerCommandHandler before the launch call; cleared by
        /// DisableSpinners.
        /// </summary>
        public bool ObrotroLicenseServerInstallationLaunching
        {
            get
            {
                return _obrotroLicenseServerInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroLicenseServerInstallationLaunching, value, () => this.ObrotroLicenseServerInstallationLaunching);
            }
        }

        /// <summary>
        /// Cached with argument false in the constructor. The license-server detector does not read
        /// this field; it queries its own group with true.
        /// </summary>
        private InstallState _licenseServerComponentGroupState;

        
        public InstallState LicenseServerComponentGroupState
        {
            get
            {
                return this._licenseServerComponentGroupState;
            }
        }
        #endregion

        #region ObrotroStoreFront detection method results
        
        /// <summary>
        /// Returned by InstallObrotroStoreFrontCommandCanExecute. Missing, corrupt and upgradeable
        /// states all leave it true.
        /// </summary>
        public bool ObrotroStoreFrontInstallationEnabled
        {
            get
            {
                return _obrotroStoreFrontInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroStoreFrontInstallationEnabled, value, () => this.ObrotroStoreFrontInstallationEnabled);
            }
        }

       
        public string ObrotroStoreFrontInstallationTitle
        {
            get
            {
                return _obrotroStoreFrontInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroStoreFrontInstallationTitle, value, () => this.ObrotroStoreFrontInstallationTitle);
            }
        }

        
        public string ObrotroStoreFrontInstallationDescription
        {
            get
            {
                return _obrotroStoreFrontInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroStoreFrontInstallationDescription, value, () => this.ObrotroStoreFrontInstallationDescription);
            }
        }

        /// <summary>
        /// Set by InstallObrotroStoreFrontCommandHandler before the launch call; cleared by
        /// DisableSpinners.
        /// </summary>
        public bool ObrotroStoreFrontInstallationLaunching
        {
            get
            {
                return _obrotroStoreFrontInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._obrotroStoreFrontInstallationLaunching, value, () => this.ObrotroStoreFrontInstallationLaunching);
            }
        }
        #endregion

        #region Wem agent detection method results

        /// <summary>
        /// Names used to find the agent installer and its version file on the media. WemAgentFolder
        /// ends with a backslash, and LaunchAppAndClose checks whether an app name contains it to
        /// decide whether to skip the extra command-line switches.
        /// </summary>
        public const string WemAgentInstallerExeName = "Obrotro-Workspace-Environment-Management-Agent.exe";
        public const string WemAgentVersionFile = "Agent-Version.txt";
        public const string WemAgentFolder = "Workspace Environment Management\\";

        /// <summary>
        /// Recomputed on each read from InstallationEnvironment.CDRoot.
        /// DetectPreinstalledWemAgentFeatures reads the media agent version from
        /// WemAgentVersionFile inside this folder.
        /// </summary>
        public static string WemInstallerPath
        {
            get
            {
                return Path.Combine(InstallationEnvironment.CDRoot, WemAgentFolder);
            }
        }

        /// <summary>
        /// Returned by InstallWemAgentCommandCanExecute and checked again inside
        /// InstallWemAgentCommandHandler before launching.
        /// </summary>
        public bool WemAgentInstallationEnabled
        {
            get
            {
                return _wemAgentInstallationEnabled;
            }
            set
            {
                this.OnPropertyChanged(ref this._wemAgentInstallationEnabled, value, () => this.WemAgentInstallationEnabled);
            }
        }

        /// <summary>
        /// Set by InstallWemAgentCommandHandler only when the tile is enabled on a VDA OS; cleared
        /// by DisableSpinners.
        /// </summary>
        public bool WemAgentInstallationLaunching
        {
            get
            {
                return _wemAgentInstallationLaunching;
            }
            set
            {
                this.OnPropertyChanged(ref this._wemAgentInstallationLaunching, value, () => this.WemAgentInstallationLaunching);
            }
        }

        /// <summary>
        /// When no agent is installed on a supported OS, the detector sets no description, so it
        /// keeps its previous value, initially null.
        /// </summary>
        public string WemAgentInstallationDescription
        {
            get
            {
                return _wemAgentInstallationDescription;
            }
            set
            {
                this.OnPropertyChanged(ref this._wemAgentInstallationDescription, value, () => this.WemAgentInstallationDescription);
            }
        }

        public string WemAgentInstallationTitle
        {
            get
            {
                return _wemAgentInstallationTitle;
            }
            set
            {
                this.OnPropertyChanged(ref this._wemAgentInstallationTitle, value, () => this.WemAgentInstallationTitle);
            }
        }
        #endregion

        #region Launch Command Objects
        
        /// <summary>
        /// All command properties are assigned once in the constructor; this class never replaces
        /// them afterwards.
        /// </summary>
        public SimpleParameterCommand InstallServerCommand { get; set; }
        
        public SimpleParameterCommand InstallVdaCommand { get; set; }

        
        public SimpleParameterCommand InstallVdaForServerCommand { get; set; }

        
        public SimpleParameterCommand InstallObrotroStudioCommand { get; set; }

        
        public SimpleParameterCommand InstallObrotroWebStudioCommand { get; set; }
        


        /// <summary>
        /// The three link commands open URLs taken from PageStrings through CoreUtilities.OpenUrl.
        /// Their CanExecute methods always return true, so they stay available regardless of
        /// detection results.
        /// </summary>
        public SimpleParameterCommand EdocsCommand { get; set; }
        
        public SimpleParameterCommand UpgradeCenterCommand { get; set; }

        
        public SimpleParameterCommand KnowledgeCenterCommand { get; set; }



        
        public SimpleParameterCommand InstallPrintServerCommand { get; set; }

        
        public SimpleParameterCommand InstallObrotroDirectorCommand { get; set; }

        
        public SimpleParameterCommand InstallObrotroLicenseServerCommand { get; set; }

        
        public SimpleParameterCommand InstallObrotroStoreFrontCommand { get; set; }
        
        
        public SimpleParameterCommand InstallUserCredentialCommand { get; set; }

        
        public SimpleParameterCommand InstallSPACommand { get; set; }

        public SimpleParameterCommand InstallSRCommand { get; set; }

        public SimpleParameterCommand InstallWemAgentCommand { get; set; }

        #endregion

        public bool AutoRunReady
        {
            get
            {
                return this._autoRunReady;
            }

            set
            {
                // The property change is raised first. The event is then invoked with the new
                // value on every assignment, whether or not the value changed, and only when at
                // least one handler is attached.
                this.OnPropertyChanged(ref this._autoRunReady, value, () => this.AutoRunReady);

                if(AutoRunReadyEventHandler != null)
                {
                    AutoRunReadyEventHandler(value);
                }
            }
        }

        #region Popup View Models
        /// <summary>
        /// viewmodel for the Obrotro Studio popup window.
        /// </summary>
        public MoreInfoViewModel ObrotroStudioMoreInfoViewModel { get; set; }

        /// <summary>
        /// viewmodel for the Obrotro Web Studio popup window.
        /// </summary>
        public MoreInfoViewModel ObrotroWebStudioMoreInfoViewModel { get; set; }

        /// <summary>
        /// viewmodel for the Obrotro Director popup window.
        /// </summary>
        public MoreInfoViewModel ObrotroDirectorMoreInfoViewModel { get; set; }

        /// <summary>
        /// viewmodel for the Print Server popup window.
        /// </summary>
        public MoreInfoViewModel PrintServerMoreInfoViewModel { get; set; }

        /// <summary>
        /// viewmodel for the Obrotro License Server popup window.
        /// </summary>
        public MoreInfoViewModel ObrotroLicenseServerMoreInfoViewModel { get; set; }

        /// <summary>
        /// viewmodel for the Obrotro StoreFront popup window.
        /// </summary>
        public MoreInfoViewModel ObrotroStoreFrontMoreInfoViewModel { get; set; }

        /// <summary>
        /// viewmodel for the Obrotro User Credential Server popup window.
        /// </summary>
        public MoreInfoViewModel ObrotroUserCredentialMoreInfoViewModel { get; set; }

        /// <summary>
        /// viewmodel for the Obrotro SPA popup window.
        /// </summary>
        public MoreInfoViewModel ObrotroSPAMoreInfoViewModel { get; set; }

        /// <summary>
        /// viewmodel for the Obrotro SR popup window.
        /// </summary>
        public MoreInfoViewModel ObrotroSRMoreInfoViewModel { get; set; }
        
        /// <summary>
        /// viewmodel for the Wem agent popup window.
        /// </summary>
        public MoreInfoViewModel WemAgentMoreInfoViewModel { get; set; }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoRunWindowViewModel"/> class.
        /// </summary>
        protected AutoRunWindowViewModel()
        {
            // The window starts interactive. LaunchAppAndClose switches this off during a launch,
            // and DisableSpinners switches it back on.
            IsEnabled = true;

            // Plain headers are set before the worker starts, so the upgrade texts that detection
            // may assign later are not overwritten.
            ServersHeader = PageStrings.InstallationOptions_ColumnTitle_Servers;
            WorkstationsHeader = PageStrings.InstallationOptions_ColumnTitle_Workstations;
            ExtendHeader = PageStrings.InstallationOptions_ColumnTitle_ManagementComponents;

            // Each install command pairs a handler, which chooses between OsRemovalLink and a
            // launch, with a CanExecute that returns the tile's Enabled property. The detection
            // results therefore decide which buttons can fire.
            this.InstallPrintServerCommand = new SimpleParameterCommand(this.InstallPrintServerCommandHandler, this.InstallPrintServerCommandCanExecute);
            this.InstallUserCredentialCommand = new SimpleParameterCommand(InstallUserCredentialCommandHandler, InstallUserCredentialCommandCanExecute);
            this.InstallSPACommand = new SimpleParameterCommand(InstallSPACommandHandler, InstallSPACommandCanExecute);
            this.InstallSRCommand = new SimpleParameterCommand(InstallSRCommandHandler, InstallSRCommandCanExecute);
            this.InstallServerCommand = new SimpleParameterCommand(this.InstallServerCommandHandler, this.InstallServerCommandCanExecute);
            this.InstallVdaCommand = new SimpleParameterCommand(this.InstallVdaCommandHandler, this.InstallVdaCommandCanExecute);

            this.InstallVdaForServerCommand = new SimpleParameterCommand(this.InstallVdaForServerCommandHandler, this.InstallVdaForServerCommandCanExecute);

            // The studio command uses the DesktopStudio-named handler and CanExecute pair, which
            // read and write the ObrotroStudio* properties.
            this.InstallObrotroStudioCommand = new SimpleParameterCommand(this.InstallDesktopStudioCommandHandler, this.InstallDesktopStudioCommandCanExecute);
            this.InstallObrotroWebStudioCommand = new SimpleParameterCommand(this.InstallObrotroWebStudioCommandHandler, this.InstallObrotroWebStudioCommandCanExecute);
            
            // Link commands have no detection dependency and work before the worker finishes.
            this.EdocsCommand = new SimpleParameterCommand(this.EDocsCommandHandler, this.EDocsCommandCanExecute);
            this.UpgradeCenterCommand = new SimpleParameterCommand(this.UpgradeCenterCommandHandler, this.UpgradeCenterCommandCanExecute);
            this.KnowledgeCenterCommand = new SimpleParameterCommand(this.KnowledgeCenterCommandHandler, this.KnowledgeCenterCommandCanExecute);

            this.InstallObrotroDirectorCommand = new SimpleParameterCommand(this.InstallObrotroDirectorCommandHandler, this.InstallObrotroDirectorCommandCanExecute);
            this.InstallObrotroLicenseServerCommand = new SimpleParameterCommand(this.InstallObrotroLicenseServerCommandHandler, this.InstallObrotroLicenseServerCommandCanExecute);
            this.InstallObrotroStoreFrontCommand = new SimpleParameterCommand(this.InstallObrotroStoreFrontCommandHandler, this.InstallObrotroStoreFrontCommandCanExecute);
            this.InstallWemAgentCommand = new SimpleParameterCommand(this.InstallWemAgentCommandHandler, this.InstallWemAgentCommandCanExecute);

            // Detection runs on the worker's thread, so the MSI and component queries do not block
            // the constructor. RunWorkerCompleted is raised through the synchronization context
            // captured when RunWorkerAsync is called.
            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += delegate(object sender, DoWorkEventArgs args)
                {
                    // Any exception from manager creation, state queries or a detector is caught
                    // here and placed in args.Result rather than args.Error. The completion
                    // handler therefore tests Result, and the detectors after a throwing one do
                    // not run.
                    try
                    {
                        // Managers must exist before the component groups below, which all take
                        // _serverManager, and before the detectors, which call GetComponent on
                        // them.
                        _serverManager = new InstallationManager(ProductName.Server);
                        _vdaManager = new InstallationManager(ProductName.Vda);
                        _printManager = new InstallationManager(ProductName.PrintServer);
                        _userCredentialManager = new InstallationManager(ProductName.UserCredential);
                        _SRManager = new InstallationManager(ProductName.SR);

                        // Keeping these instances in fields lets the Director, web studio, console
                        // and SPA detectors call CanInstallOnThisMachine on the same objects
                        // later.
                        brokerServicesComponentGroup = new BrokerServicesComponentGroup(_serverManager);
                        managementConsoleComponentGroup = new ManagementConsoleComponentGroup(_serverManager);
                        webStudioComponentGroup = new WebStudioComponentGroup(_serverManager);
                        dmcComponentGroup = new DmcComponentGroup(_serverManager);
                        licenseServerComponentGroup = new LicenseServerComponentGroup(_serverManager);
                        spaComponentGroup = new SPABrokerComponentGroup(_serverManager);

                        // Each state is read once here with argument false and cached. The
                        // read-only state properties and most detectors use these cached values
                        // instead of querying again.
                        _brokerServicesComponentGroupState = brokerServicesComponentGroup.InstallationStatus(false);
                        _managementConsoleComponentGroupState = managementConsoleComponentGroup.InstallationStatus(false);
                        _webStudioComponentGroupState = webStudioComponentGroup.InstallationStatus(false);
                        _dmcComponentGroupState = dmcComponentGroup.InstallationStatus(false);
                        _licenseServerComponentGroupState = licenseServerComponentGroup.InstallationStatus(false);
                        _spaComponentGroupState = spaComponentGroup.InstallationStatus(false);

                        // OR of all six cached states against Upgradeable. Example: with broker
                        // NotInstalled, console Upgradeable and the rest Installed, the result is
                        // true. When _serverUpgrading is also true, any of the Director, web
                        // studio, console or SPA tiles whose own state is NotInstalled or Corrupt
                        // then shows the unavailable text.
                        this._isAnyControllerComponentGroupUpgradeable =
                           _brokerServicesComponentGroupState == InstallState.Upgradeable ||
                           _managementConsoleComponentGroupState == InstallState.Upgradeable ||
                           _webStudioComponentGroupState == InstallState.Upgradeable ||
                           _dmcComponentGroupState == InstallState.Upgradeable ||
                           _licenseServerComponentGroupState == InstallState.Upgradeable ||
                           _spaComponentGroupState == InstallState.Upgradeable;

                        // Order matters: DetectPreinstalledServerFeatures sets _serverUpgrading,
                        // which the console, web studio, Director, license-server and SPA
                        // detectors read afterwards. Any detector run before it would see false.
                        this.DetectPreinstalledServerFeatures();
                        this.DetectPreinstalledPrintServerFeatures();
                        this.DetectPreinstalledConsoleFeatures();
                        this.DetectPreinstalledVdaFeatures();
                        this.DetectPreinstalledObrotroWebStudioFeatures();
                        this.DetectPreinstalledObrotroDirectorFeatures();
                        this.DetectPreinstalledObrotroLicenseServerFeatures();
                        this.DetectPreinstalledObrotroStoreFrontFeatures();
                        this.DetectPreinstalledObrotroUserCredentialFeatures();
                        this.DetectPreinstalledObrotroSPAFeatures();
                        this.DetectPreinstalledObrotroSRFeatures();
                        this.DetectPreinstalledWemAgentFeatures();
                    }
                    catch (Exception ex)
                    {
                        // Storing the exception ends the work normally, so RunWorkerCompleted
                        // still fires and handles the failure.
                        args.Result = ex;
                    }
                };
                worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs args)
                {
                    // On failure the error is reported and CoreUtilities.Exit is called with
                    // InstallResult.Failed. The readiness assignment below comes after this branch
                    // in the code.
                    if (args.Result is Exception)
                    {
                        CoreUtilities.ReportError(args.Result as Exception);
                        CoreUtilities.Exit(InstallResult.Failed);
                    }
                    // Assigning true invokes AutoRunReadyEventHandler(true) through the property
                    // setter.
                    this.AutoRunReady = true;
                };

                // Popup view models are created on the constructor's thread before RunWorkerAsync.
                // They therefore exist when LaunchAppAndClose later hides all of them. Each takes
                // its text from PageStrings and uses the medium popup style.
                this.ObrotroStudioMoreInfoViewModel = new MoreInfoViewModel(Obrotro.MetaInstaller.UI.Resources.PageStrings.InstallationOptions_Button_Console_Description_Install) { PopupStyle = PopupStyle.Medium };
                this.ObrotroWebStudioMoreInfoViewModel = new MoreInfoViewModel(Obrotro.MetaInstaller.UI.Resources.PageStrings.InstallationOptions_Popup_ObrotroWebStudio) { PopupStyle = PopupStyle.Medium };
                this.ObrotroDirectorMoreInfoViewModel = new MoreInfoViewModel(Obrotro.MetaInstaller.UI.Resources.PageStrings.InstallationOptions_Popup_ObrotroDirector) { PopupStyle = PopupStyle.Medium };
                this.ObrotroLicenseServerMoreInfoViewModel = new MoreInfoViewModel(Obrotro.MetaInstaller.UI.Resources.PageStrings.InstallationOptions_Popup_ObrotroLicenseServer) { PopupStyle = PopupStyle.Medium };
                this.ObrotroStoreFrontMoreInfoViewModel = new MoreInfoViewModel(Obrotro.MetaInstaller.UI.Resources.PageStrings.InstallationOptions_Popup_ObrotroStoreFront) { PopupStyle = PopupStyle.Medium };

                this.PrintServerMoreInfoViewModel = new MoreInfoViewModel(Obrotro.MetaInstaller.UI.Resources.PageStrings.InstallationOptions_Button_PrintController_Description) { PopupStyle = PopupStyle.Medium };

                this.ObrotroUserCredentialMoreInfoViewModel = new MoreInfoViewModel(Obrotro.MetaInstaller.UI.Resources.PageStrings.InstallationOptions_Popup_UserCredential) { PopupStyle = PopupStyle.Medium };
                this.ObrotroSPAMoreInfoViewModel = new MoreInfoViewModel(Obrotro.MetaInstaller.UI.Resources.PageStrings.InstallationOptions_Popup_SPA_Description) { PopupStyle = PopupStyle.Medium };
                this.ObrotroSRMoreInfoViewModel = new MoreInfoViewModel(Obrotro.MetaInstaller.UI.Resources.PageStrings.InstallationOptions_Popup_SR_Description) { PopupStyle = PopupStyle.Medium };
                this.WemAgentMoreInfoViewModel = new MoreInfoViewModel(Obrotro.MetaInstaller.UI.Resources.PageStrings.InstallationOptions_Button_WemAgent_Description) { PopupStyle = PopupStyle.Medium };
                // Starting the worker is the last step, after every command and popup view model
                // exists.
                worker.RunWorkerAsync();
            }
        }
        
        /// <summary>
        /// Routes by OS. On win2K3 or win2K8 it opens OsRemovalLink and logs any failure, leaving
        /// the tile idle. On every other OS it sets the spinner flag first, so the spinner shows
        /// while LaunchPrintServerInstallation runs, and then calls it.
        /// </summary>
        void InstallPrintServerCommandHandler(object item)
        {
            if (InstallationEnvironment.OSVersion == OS.win2K3 ||
                InstallationEnvironment.OSVersion == OS.win2K8)
            {
                try
                {
                    // The link goes through ProcessStartInfo. Any exception raised while opening
                    // it is logged with its message and not rethrown.
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                PrintServerInstallationLaunching = true;
                LaunchPrintServerInstallation();
            }
        }

        /// <summary>
        /// The print CanExecute simply mirrors the detector's Enabled result; it does not check the
        /// OS.
        /// </summary>
        bool InstallPrintServerCommandCanExecute(object item)
        {
            return PrintServerInstallationEnabled;
        }

        /// <summary>
        /// Rejects five server versions, from win2K3 through win2K12R2, by opening OsRemovalLink.
        /// Any other OS launches the user credential installation with its spinner on.
        /// </summary>
        void InstallUserCredentialCommandHandler(object item)
        {
            if (InstallationEnvironment.OSVersion == OS.win2K3 ||
                InstallationEnvironment.OSVersion == OS.win2K8 ||
                InstallationEnvironment.OSVersion == OS.win2K8R2 ||
                InstallationEnvironment.OSVersion == OS.win2K12 ||
                InstallationEnvironment.OSVersion == OS.win2K12R2)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                UserCredentialInstallationLaunching = true;
                LaunchUserCredentialInstallation();
            }
        }

        bool InstallUserCredentialCommandCanExecute(object item)
        {
            return UserCredentialInstallationEnabled;
        }

        /// <summary>
        /// The SPA list mixes two server versions (win2K3, win2K8) with two client versions (win7,
        /// win8). Those four open OsRemovalLink, and every other OS launches.
        /// </summary>
        void InstallSPACommandHandler(object item)
        {
            if (InstallationEnvironment.OSVersion == OS.win2K3 ||
                InstallationEnvironment.OSVersion == OS.win2K8 ||
                InstallationEnvironment.OSVersion == OS.win7 ||
                InstallationEnvironment.OSVersion == OS.win8)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                SPAInstallationLaunching = true;
                LaunchSPAInstallation();
            }
        }

        bool InstallSPACommandCanExecute(object item)
        {
            return SPAInstallationEnabled;
        }

        /// <summary>
        /// Same OS list as the SPA handler. The SR detector keeps the tile enabled in nearly every
        /// branch, so this list is what stops a launch on those versions.
        /// </summary>
        void InstallSRCommandHandler(object item)
        {
            if (InstallationEnvironment.OSVersion == OS.win2K3 ||
                InstallationEnvironment.OSVersion == OS.win2K8 ||
                InstallationEnvironment.OSVersion == OS.win7 ||
                InstallationEnvironment.OSVersion == OS.win8)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                SRInstallationLaunching = true;
                LaunchSRInstallation();
            }
        }

        /// <summary>
        /// Uses the same OS test as DetectPreinstalledWemAgentFeatures. When neither
        /// CoreUtilities.IsVdaOS nor IsVdaServerOS holds, the tile was left enabled with the
        /// unsupported message, and a click opens OsRemovalLink. Otherwise it launches only if the
        /// tile is still enabled, a check that this handler repeats itself in addition to
        /// CanExecute.
        /// </summary>
        void InstallWemAgentCommandHandler(object item)
        {
            if (!CoreUtilities.IsVdaOS && !CoreUtilities.IsVdaServerOS)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                if (WemAgentInstallationEnabled)
                {
                    WemAgentInstallationLaunching = true;
                    LaunchWemAgentInstallation();
                }
            }
        }

        /// <summary>
        /// SR CanExecute mirrors SRInstallationEnabled, which the SR detector sets false only for a
        /// newer installed version.
        /// </summary>
        bool InstallSRCommandCanExecute(object item)
        {
            return SRInstallationEnabled;
        }

        /// <summary>
        /// Agent CanExecute mirrors WemAgentInstallationEnabled, which is false only when a newer
        /// agent than the media version is installed.
        /// </summary>
        bool InstallWemAgentCommandCanExecute(object item)
        {
            return WemAgentInstallationEnabled;
        }

        /// <summary>
        /// Rejects win2K3 through win2K12R2 by opening OsRemovalLink. On any other OS the
        /// controller spinner is turned on and LaunchServerInstallation is called.
        /// </summary>
        void InstallServerCommandHandler(object item)
        {
            if (InstallationEnvironment.OSVersion == OS.win2K3 ||
                InstallationEnvironment.OSVersion == OS.win2K8 ||
                InstallationEnvironment.OSVersion == OS.win2K8R2 ||
                InstallationEnvironment.OSVersion == OS.win2K12 ||
                InstallationEnvironment.OSVersion == OS.win2K12R2)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                DdcInstallationLaunching = true;
                LaunchServerInstallation();
            }
        }

        bool InstallServerCommandCanExecute(object item)
        {
            // Mirrors the two-pass result of DetectPreinstalledServerFeatures.
            return DdcInstallationEnabled;
        }

        /// <summary>
        /// Switch on the OS enum. win2K, winXp, win7 and win8 open OsRemovalLink; these are the
        /// cases DetectPreinstalledVdaFeatures re-enables with warning text. win10 launches only
        /// when CoreUtilities.IsSupportedWin10 holds and otherwise opens the link. Every other
        /// value launches directly.
        /// </summary>
        void InstallVdaCommandHandler(object item)
        {
            switch(InstallationEnvironment.OSVersion)
            {
                case OS.win2K:
                case OS.winXp:
                    try
                    {
                        Process.Start(new ProcessStartInfo(OsRemovalLink));
                    }
                    catch (Exception exception)
                    {
                        Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                    }
                    break;
                case OS.win7:
                case OS.win8:
                    try
                    {
                        Process.Start(new ProcessStartInfo(OsRemovalLink));
                    }
                    catch (Exception exception)
                    {
                        Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                    }
                    break;
                case OS.win10:
                    // An unsupported Windows 10 gets an enabled tile from the detector, so this
                    // check decides the outcome of the click.
                    if (CoreUtilities.IsSupportedWin10)
                    {
                        VdaInstallationLaunching = true;
                        LaunchVdaInstallation();
                    }
                    else
                    {
                        try
                        {
                            Process.Start(new ProcessStartInfo(OsRemovalLink));
                        }
                        catch (Exception exception)
                        {
                            Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                        }
                    }
                    break;
                // Any OS not named above, including server versions, goes straight to the launch
                // with the spinner on.
                default:
                    VdaInstallationLaunching = true;
                    LaunchVdaInstallation();
                    break;
            }
        }

        bool InstallVdaCommandCanExecute(object item)
        {
            // Mirrors VdaInstallationEnabled, so a disabled workstation VDA tile never reaches the
            // switch above.
            return VdaInstallationEnabled;
        }

        /// <summary>
        /// Mirrors the server-VDA detector. A click on a machine where CoreUtilities.IsVdaServerOS
        /// is false opens OsRemovalLink; that is the case the detector leaves enabled with the
        /// unsupported message.
        /// </summary>
        void InstallVdaForServerCommandHandler(object item)
        {
            if (!CoreUtilities.IsVdaServerOS)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                VdaForServerInstallationLaunching = true;
                LaunchVdaForServersInstallation();
            }
        }

        bool InstallVdaForServerCommandCanExecute(object item)
        {
            return VdaForServerInstallationEnabled;
        }

        /// <summary>
        /// Rejects more than the server-product handlers: win2K3, win2K8, win2K8R2, win7 and win8,
        /// and also any 32-bit environment through InstallationEnvironment.IsX86. All of these open
        /// OsRemovalLink instead of launching.
        /// </summary>
        void InstallDesktopStudioCommandHandler(object item)
        {
            if (InstallationEnvironment.OSVersion == OS.win2K3 ||
                InstallationEnvironment.OSVersion == OS.win2K8 ||
                InstallationEnvironment.OSVersion == OS.win7 ||
                InstallationEnvironment.OSVersion == OS.win8 ||
                InstallationEnvironment.OSVersion == OS.win2K8R2 ||
                InstallationEnvironment.IsX86())
            {
                try
                {
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                ObrotroStudioInstallationLaunching = true;
                LaunchObrotroStudioInstallation();
            }
        }

        bool InstallDesktopStudioCommandCanExecute(object item)
        {
            // Mirrors ObrotroStudioInstallationEnabled, which stays true with the unsupported
            // message whenever the console group cannot install.
            return ObrotroStudioInstallationEnabled;
        }

        bool InstallObrotroWebStudioCommandCanExecute(object item)
        {
            return ObrotroWebStudioInstallationEnabled;
        }

        /// <summary>
        /// Same five-version rejection list as the server handler. Other OS versions turn on the
        /// web studio spinner and launch.
        /// </summary>
        void InstallObrotroWebStudioCommandHandler(object item)
        {
            if (InstallationEnvironment.OSVersion == OS.win2K3 ||
                InstallationEnvironment.OSVersion == OS.win2K8 ||
                InstallationEnvironment.OSVersion == OS.win2K8R2 ||
                InstallationEnvironment.OSVersion == OS.win2K12 ||
                InstallationEnvironment.OSVersion == OS.win2K12R2)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                ObrotroWebStudioInstallationLaunching = true;
                LaunchObrotroWebStudioInstallation();
            }
        }

        bool InstallObrotroDirectorCommandCanExecute(object item)
        {
            return ObrotroDirectorInstallationEnabled;
        }

        /// <summary>
        /// Same five-version rejection list; other versions turn on the Director spinner and
        /// launch.
        /// </summary>
        void InstallObrotroDirectorCommandHandler(object item)
        {
            if (InstallationEnvironment.OSVersion == OS.win2K3 ||
                InstallationEnvironment.OSVersion == OS.win2K8 ||
                InstallationEnvironment.OSVersion == OS.win2K8R2 ||
                InstallationEnvironment.OSVersion == OS.win2K12 ||
                InstallationEnvironment.OSVersion == OS.win2K12R2)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                ObrotroDirectorInstallationLaunching = true;
                LaunchObrotroDirectorInstallation();
            }
        }

        bool InstallObrotroLicenseServerCommandCanExecute(object item)
        {
            return ObrotroLicenseServerInstallationEnabled;
        }

        /// <summary>
        /// Same five-version rejection list. The license-server detector also re-enables the tile
        /// on server OS versions where its group cannot install, so this list decides what those
        /// clicks do.
        /// </summary>
        void InstallObrotroLicenseServerCommandHandler(object item)
        {
            if (InstallationEnvironment.OSVersion == OS.win2K3 ||
                InstallationEnvironment.OSVersion == OS.win2K8 ||
                InstallationEnvironment.OSVersion == OS.win2K8R2 ||
                InstallationEnvironment.OSVersion == OS.win2K12 ||
                InstallationEnvironment.OSVersion == OS.win2K12R2)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                ObrotroLicenseServerInstallationLaunching = true;
                LaunchObrotroLicenseServerInstallation();
            }
        }

        bool InstallObrotroStoreFrontCommandCanExecute(object item)
        {
            return ObrotroStoreFrontInstallationEnabled;
        }

        /// <summary>
        /// Same five-version rejection list. The StoreFront detector re-enables the tile with the
        /// unsupported message on any server OS whose group cannot install.
        /// </summary>
        void InstallObrotroStoreFrontCommandHandler(object item)
        {
            if (InstallationEnvironment.OSVersion == OS.win2K3 ||
                InstallationEnvironment.OSVersion == OS.win2K8 ||
                InstallationEnvironment.OSVersion == OS.win2K8R2 ||
                InstallationEnvironment.OSVersion == OS.win2K12 ||
                InstallationEnvironment.OSVersion == OS.win2K12R2)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(OsRemovalLink));
                }
                catch (Exception exception)
                {
                    Log.TraceErr("Unable to launch KB article due to exception {0}", exception.Message);
                }
            }
            else
            {
                ObrotroStoreFrontInstallationLaunching = true;
                LaunchObrotroStoreFrontInstallation();
            }
        }

        void EDocsCommandHandler(object item)
        {
            // Opens a URL held in PageStrings, so the target can change with the resource text
            // without code changes.
            CoreUtilities.OpenUrl(PageStrings.InstallationOptions_Button_eDocs_URL);
        }

        bool EDocsCommandCanExecute(object item)
        {
            return true;
        }

        /// <summary>
        /// Like the other link handlers, there is no error handling here; any failure is up to
        /// CoreUtilities.OpenUrl.
        /// </summary>
        void UpgradeCenterCommandHandler(object item)
        {
            CoreUtilities.OpenUrl(PageStrings.InstallationOptions_Button_UpgradeCenter_URL);
        }

        void KnowledgeCenterCommandHandler(object item)
        {
            CoreUtilities.OpenUrl(PageStrings.InstallationOptions_Button_KnowledgeCenter_URL);
        }

        bool UpgradeCenterCommandCanExecute(object item)
        {
            return true;
        }

        bool KnowledgeCenterCommandCanExecute(object item)
        {
            return true;
        }

        /// <summary>
        /// Detects the print server installation features.
        /// </summary>
        protected virtual void DetectPreinstalledPrintServerFeatures()
        {
            // The title is set first so the tile has one even on the early 32-bit return below.
            this.PrintServerInstallationTitle = PageStrings.InstallationOptions_Button_PrintController_Title;
            // The group exists only for this check. Its answer is the starting Enabled value,
            // which the branches below may override.
            PrintServerComponentGroup tempGrp = new PrintServerComponentGroup(_printManager);
            this.PrintServerInstallationEnabled = tempGrp.CanInstallOnThisMachine();

            // On a 32-bit environment the tile is disabled with the invalid-OS text, and none of
            // the version checks below run.
            if (InstallationEnvironment.IsX86())
            {
                this.PrintServerInstallationEnabled = false;
                this.PrintServerInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                return;
            }

            // Only the first product related to the component's upgrade code (index 0) is read. If
            // one is found, its installed version replaces the MsiVersion.Min sentinel, so Min
            // afterwards means no related product was found.
            var component = _printManager.GetComponent<PrintServerComponent>();
            string installedKey;
            uint index = 0;
            MsiVersion installedProductVersion = MsiVersion.Min;
            if ((installedKey = Msi.EnumRelatedProducts(component.UpgradeCode, index)) != null)
            {
                Msi.GetInstalledProductVersion(installedKey, out installedProductVersion);
            }

            // The media version comes from the x64 print server package under CDRoot. If that file
            // is missing, mediaVersion stays at Min.
            string filePath = Path.Combine(InstallationEnvironment.CDRoot, @"Universal Print Server\UpsServer_x64.msi");
            MsiVersion mediaVersion = MsiVersion.Min;
            if (File.Exists(filePath))
            {
                mediaVersion = Msi.GetPackageVersion(filePath);
            }

            // Decides whether an installed print server is newer than the media. If either version
            // is still Min, a direct comparison is impossible, so it falls back to the
            // meta-installer component reporting UnknownNewer. Example: media 2.0 with installed
            // 2.1 gives true; media 2.1 with installed 2.1 gives false; no install found uses the
            // fallback.
            bool isNewer = false;
            var metaInstallerComponent = _printManager.GetComponent<MetaInstallerComponent>();
            if (mediaVersion.Equals(MsiVersion.Min) || installedProductVersion.Equals(MsiVersion.Min))
            {
                isNewer = metaInstallerComponent.InstalledProductVersion == ProductVersion.UnknownNewer;
            }
            else if (mediaVersion < installedProductVersion)
            {
                isNewer = true;
            }
                
            // A newer install disables the tile whatever CanInstallOnThisMachine said.
            if (isNewer)
            {
                this.PrintServerInstallationEnabled = false;
                this.PrintServerInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.NewerVersionDetected;
            }
            else
            {
                if (this.PrintServerInstallationEnabled)
                {
                    var printServerComponent = _printManager.GetComponent<PrintServerComponent>();

                    // Three-way description. Some version installed and already the current one
                    // gives the modify text; installed but not current gives the upgrade text;
                    // nothing installed leaves the description empty.
                    this.PrintServerInstallationDescription = printServerComponent.AVersionIsInstalled
                        ? printServerComponent.AlreadyInstalled
                            ? PageStrings.InstallationOptions_Button_PrintController_Description_Modify
                            : PageStrings.InstallationOptions_Button_Description_Upgrade
                        : string.Empty;
                }
                else
                {
                    // When the group cannot install, a server OS keeps the tile enabled with the
                    // unsupported message, so a click reaches InstallPrintServerCommandHandler and
                    // its OS list. A workstation OS gets a disabled tile with the invalid-OS text.
                    if (InstallationEnvironment.IsServerOS)
                    {
                        this.PrintServerInstallationEnabled = true;
                        this.PrintServerInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                    }
                    else
                    {
                        this.PrintServerInstallationEnabled = false;
                        this.PrintServerInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                    }
                }
            }
        }

        /// <summary>
        /// Detects the server installation features.
        /// </summary>
        protected virtual void DetectPreinstalledServerFeatures()
        {
            // The server meta-installer component is read once. Its UnknownNewer result blocks the
            // tile and takes priority among the disabled descriptions.
            var mic = _serverManager.GetComponent<MetaInstallerComponent>();
            // A separate broker group used only for the final CanInstallOnThisMachine check; the
            // brokerServicesComponentGroup field is not used here.
            BrokerServicesComponentGroup brokerServicesCG = new BrokerServicesComponentGroup(_serverManager);

            bool isNewer = (mic.InstalledProductVersion == ProductVersion.UnknownNewer);

            // Written to the field rather than through Upgrade, so no property change is raised
            // for Upgrade here. The detectors that run later read the field.
            _serverUpgrading = mic.AVersionIsInstalled && !mic.AlreadyInstalled;
            // The setup executable must sit in the same directory as the running assembly. If
            // Directory is null, the media is treated as missing.
            var aDvdOrNetworkPath = new FileInfo(Assembly.GetExecutingAssembly().Location);

            bool canInstallMetainstaller = aDvdOrNetworkPath.Directory != null && File.Exists(Path.Combine(aDvdOrNetworkPath.Directory.FullName, XenDesktopServerSetup));

            // The domain-controller state is only logged here; the branches below apply it.
            if (InstallationEnvironment.IsDomainController)
            {
                Log.TraceMsg("This machine is a domain controller");
            }
            
            this.DdcInstallationTitle = PageStrings.InstallationOptions_Button_Server_Title;

            // True when the SPA meta-installer component reports any installed version. Together
            // with an absent server product, it blocks the controller tile and selects the
            // SPA-specific description.
            bool isSPAInstalled = _serverManager.GetComponent<SPAMetaInstallerComponent>().AVersionIsInstalled;
            // The first pass sets Enabled only. On a server OS by CoreUtilities.IsServerOS, the
            // tile is disabled for a domain controller, a newer installed version, or SPA present
            // without the server product. If CoreUtilities reports a non-server OS but
            // InstallationEnvironment reports a server OS, the tile is enabled with the
            // unsupported message; otherwise it is disabled as an invalid OS.
            if (canInstallMetainstaller)
            {
                //Server OS
                if (CoreUtilities.IsServerOS)
                {
                    if (InstallationEnvironment.IsDomainController || isNewer || (isSPAInstalled && !mic.AVersionIsInstalled))
                        this.DdcInstallationEnabled = false;
                    else
                        this.DdcInstallationEnabled = true;
                }
                else
                    if (InstallationEnvironment.IsServerOS)
                    {
                        this.DdcInstallationEnabled = true;
                        this.DdcInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                    }
                    else
                    {
                        this.DdcInstallationEnabled = false;
                        this.DdcInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                    }
            }
            else
            {
                // A missing setup executable always disables the tile; the second pass below
                // supplies the matching description.
                Log.TraceErr("Could not find '{0}'", XenDesktopServerSetup);
                this.DdcInstallationEnabled = false;
            }

            // The second pass picks the disabled description by priority: missing media, then
            // newer version, domain controller, SPA present, and finally invalid server. Example:
            // a domain controller with a newer install shows the newer-version text because
            // isNewer is tested first. This pass replaces the invalid-OS text that the first pass
            // may have set.
            if (!this.DdcInstallationEnabled)
            {
                if (!canInstallMetainstaller)
                {
                    this.DdcInstallationDescription = PageStrings.InstallationOptions_MetainstallerNotFoundOnMedia;
                }
                else
                {
                    if (isNewer)
                    {
                        this.DdcInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.NewerVersionDetected;
                    }
                    else
                    {
                        if (InstallationEnvironment.IsDomainController)
                        {
                            this.DdcInstallationDescription = PageStrings.InstallationOptions_Button_Server_Description_DomainController;
                        }
                        else
                        {
                            if (isSPAInstalled)
                                this.DdcInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.UnsupportedDetectedSPAInstallationUsingSPAMI;
                            else
                                this.DdcInstallationDescription = PageStrings.InstallationOptions_Button_Server_Description_InvalidServer;
                        }
                    }
                }
            }
            else
            {
                // The enabled path. The non-server split repeats the first pass's outcome; on a
                // server OS the final wording depends on whether the broker group can install
                // here.
                if (!CoreUtilities.IsServerOS)
                {
                    if (InstallationEnvironment.IsServerOS)
                    {
                        this.DdcInstallationEnabled = true;
                        this.DdcInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                    }
                    else
                    {
                        this.DdcInstallationEnabled = false;
                        this.DdcInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                    }
                }
                else
                {
                    if (brokerServicesCG.CanInstallOnThisMachine())
                    {
                        // Not the current version. If an upgrade is pending and any controller
                        // group is upgradeable, the title, description and ServersHeader switch to
                        // their upgrade texts; otherwise the fresh-install description is used.
                        // Example: an older version installed with the console group Upgradeable
                        // gives all three upgrade texts.
                        if (!mic.AlreadyInstalled)
                        {
                            if (_serverUpgrading && IsAnyControllerComponentGroupUpgradeable)
                            {
                                this.DdcInstallationTitle = PageStrings.InstallationOptions_Button_Server_Title_Upgrade;
                                
                                this.DdcInstallationDescription = PageStrings.InstallationOptions_Button_Server_Description_Upgrade;
                                ServersHeader = PageStrings.InstallationOptions_ColumnTitle_Servers_Upgrade;
                            }
                            else
                            {
                                this.DdcInstallationDescription = PageStrings.InstallationOptions_Button_Server_Install_Description;
                            }
                        }
                        else
                        {
                            // The current version is already installed, so the tile offers
                            // modification with the plain title.
                            this.DdcInstallationTitle = PageStrings.InstallationOptions_Button_Server_Title;
                            this.DdcInstallationDescription = PageStrings.InstallationOptions_Button_Server_Description_Modify;
                        }
                    }
                    else
                    {
                        // The broker group cannot install here, so the tile stays enabled with the
                        // unsupported message, and the server handler's OS list decides what a
                        // click does.
                        this.DdcInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Detects the Obrotro Director server installation features.
        /// </summary>
        protected virtual void DetectPreinstalledObrotroDirectorFeatures()
        {
            // Same newer-version gate as the other server-product tiles, based on the server
            // meta-installer component.
            var mic = _serverManager.GetComponent<MetaInstallerComponent>();
            bool isNewer = mic.InstalledProductVersion == ProductVersion.UnknownNewer;

            // The title is set before any branch, so every path below leaves one.
            ObrotroDirectorInstallationTitle = PageStrings.InstallationOptions_Button_ObrotroDirector_Title;

            if (isNewer)
            {
                ObrotroDirectorInstallationEnabled = false;
                ObrotroDirectorInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.NewerVersionDetected;
            }
            else
            {
                // Unless both CoreUtilities.IsServerOS and the shared dmc group's
                // CanInstallOnThisMachine hold, the tile gets the server/workstation split:
                // enabled with the unsupported message on a server OS, disabled with the
                // invalid-OS text otherwise.
                if (!CoreUtilities.IsServerOS || !dmcComponentGroup.CanInstallOnThisMachine())
                {
                    if (InstallationEnvironment.IsServerOS)
                    {
                        ObrotroDirectorInstallationEnabled = true;
                        ObrotroDirectorInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                    }
                    else
                    {
                        ObrotroDirectorInstallationEnabled = false;
                        ObrotroDirectorInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                    }
                }
                else
                {
                    // Decides from the state cached by the constructor worker, not from a new
                    // query.
                    switch (_dmcComponentGroupState)
                    {
                        case InstallState.Installed:
                            {
                                ObrotroDirectorInstallationEnabled = false;
                                ObrotroDirectorInstallationDescription = PageStrings.InstallationOptions_AlreadyInstalled;
                            }
                            break;
                        // Missing or corrupt: installable unless a controller upgrade is pending
                        // (_serverUpgrading plus any upgradeable controller group), in which case
                        // the tile shows the unavailable text. Example: _serverUpgrading true with
                        // broker Upgradeable disables the Director tile even though its own group
                        // is NotInstalled.
                        case InstallState.NotInstalled:
                        case InstallState.Corrupt:
                            {
                                if (dmcComponentGroup.CanInstallOnThisMachine())
                                {
                                    if (_serverUpgrading && IsAnyControllerComponentGroupUpgradeable)
                                    {
                                        ObrotroDirectorInstallationEnabled = false;
                                        ObrotroDirectorInstallationDescription = PageStrings.InstallationOptions_Button_Description_Unavailable;
                                    }
                                    else
                                    {
                                        ObrotroDirectorInstallationEnabled = true;
                                        ObrotroDirectorInstallationDescription = string.Empty;
                                    }
                                }
                                else
                                {
                                    ObrotroDirectorInstallationEnabled = false;
                                    ObrotroDirectorInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                                }
                            }
                            break;
                        // An upgradeable Director is shown disabled with the upgrade description,
                        // so this tile never starts that upgrade itself.
                        case InstallState.Upgradeable:
                            {
                                if (dmcComponentGroup.CanInstallOnThisMachine())
                                {
                                    ObrotroDirectorInstallationEnabled = false;
                                    ObrotroDirectorInstallationDescription = PageStrings.InstallationOptions_Button_Description_Upgrade;
                                }
                                else
                                {
                                    ObrotroDirectorInstallationEnabled = false;
                                    ObrotroDirectorInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                                }
                            }
                            break;
                        // Any other state disables the tile and leaves the description at its
                        // earlier value.
                        default: //Component group not applicable for current compoenent status
                            {
                                ObrotroDirectorInstallationEnabled = false;
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Detects the User Credential server installation features.
        /// </summary>
        protected virtual void DetectPreinstalledObrotroUserCredentialFeatures()
        {
            // Unlike the server-product tiles, there is no newer-version check. A throwaway
            // group's CanInstallOnThisMachine decides, and when it is true the description follows
            // the installed/current three-way split of UserCredentialService.
            this.UserCredentialInstallationTitle = PageStrings.InstallationOptions_Button_UserCredential_Title;

            UserCredentialComponentGroup tempGrp = new UserCredentialComponentGroup(_userCredentialManager);
            this.UserCredentialInstallationEnabled = tempGrp.CanInstallOnThisMachine();
            if (this.UserCredentialInstallationEnabled)
            {
                var uc = _userCredentialManager.GetComponent<UserCredentialService>();
                this.UserCredentialInstallationDescription = uc.AVersionIsInstalled
                    ? uc.AlreadyInstalled
                        ? PageStrings.InstallationOptions_UserCredential_Description_Modify
                        : PageStrings.InstallationOptions_Description_Upgrade
                    : string.Empty;
            }
            else
            {
                // Same fallback as the print tile: a server OS keeps the tile enabled with the
                // unsupported message, and a workstation OS disables it with the invalid-OS text.
                if (InstallationEnvironment.IsServerOS)
                {
                    this.UserCredentialInstallationEnabled = true;
                    this.UserCredentialInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                }
                else
                {
                    this.UserCredentialInstallationEnabled = false;
                    this.UserCredentialInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                }
            }
        }

        /// <summary>
        /// Detects the SPA installation features.
        /// </summary>
        protected virtual void DetectPreinstalledObrotroSPAFeatures()
        {
            this.SPAInstallationTitle = PageStrings.InstallationOptions_Button_SPA_Title;

            // Domain membership gates the whole tile. Domain.GetComputerDomain throws when the
            // computer's domain cannot be found or reached. An AuthenticationException is logged
            // with its own message and any other exception with a generic one, and both leave
            // isJoinedDomain false.
            bool isJoinedDomain = false;

            try
            {
                System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
                isJoinedDomain = true;
            }
            catch (System.Security.Authentication.AuthenticationException)
            {
                Log.TraceErr("This is not a domain user, do not offer to launch SPA.");
            }
            catch
            {
                Log.TraceErr("Computer is not in a domain, do not offer to launch SPA.");
            }

            // Outside a domain the tile is disabled with the non-domain description, and none of
            // the version or state checks run.
            if (!isJoinedDomain)
            {
                this.SPAInstallationEnabled = false;
                this.SPAInstallationDescription = PageStrings.InstallationOptions_Button_SPA_Description_NonDomainJoined;
            }
            else
            {
                // The newer-version gate uses the server meta-installer component. The same mic
                // later tells whether the server product is installed.
                var mic = _serverManager.GetComponent<MetaInstallerComponent>();
                if (mic.InstalledProductVersion == ProductVersion.UnknownNewer)
                {
                    this.SPAInstallationEnabled = false;
                    this.SPAInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.NewerVersionDetected;
                }
                else
                {
                    // If CoreUtilities reports a non-server OS or the SPA group cannot install,
                    // the usual split applies: enabled with the unsupported message on a server
                    // OS, disabled otherwise.
                    if (!CoreUtilities.IsServerOS || !spaComponentGroup.CanInstallOnThisMachine())
                    {
                        if (InstallationEnvironment.IsServerOS)
                        {
                            this.SPAInstallationEnabled = true;
                            this.SPAInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                        }
                        else
                        {
                            this.SPAInstallationEnabled = false;
                            this.SPAInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                        }
                    }
                    else
                    {
                        // On a domain controller the tile is disabled and the method returns
                        // before any description is set.
                        if (InstallationEnvironment.IsDomainController)
                        {
                            // SPA is not supported on a domain controller.
                            this.SPAInstallationEnabled = false;
                            return;
                        }
                        // Switches on the SPA state cached by the constructor worker.
                        switch (_spaComponentGroupState)
                        {
                            case InstallState.Installed:
                                {
                                    this.SPAInstallationEnabled = false;
                                    this.SPAInstallationDescription = PageStrings.InstallationOptions_AlreadyInstalled;
                                }
                                break;
                            // Missing or corrupt SPA has three outcomes. During a controller
                            // upgrade it is disabled with the unavailable text. When the server
                            // product is installed it is disabled with the SPA install message.
                            // Only when neither holds is it enabled with an empty description.
                            case InstallState.NotInstalled:
                            case InstallState.Corrupt:
                                {
                                    if (spaComponentGroup.CanInstallOnThisMachine())
                                    {
                                        if (_serverUpgrading && IsAnyControllerComponentGroupUpgradeable)
                                        {
                                            this.SPAInstallationEnabled = false;
                                            this.SPAInstallationDescription = PageStrings.InstallationOptions_Button_Description_Unavailable;
                                        }
                                        else
                                        {
                                            if (mic.AVersionIsInstalled)
                                            {
                                                this.SPAInstallationEnabled = false;
                                                this.SPAInstallationDescription = PageStrings.InstallationOptions_SPA_Install;
                                            }
                                            else
                                            {
                                                this.SPAInstallationEnabled = true;
                                                this.SPAInstallationDescription = string.Empty;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        this.SPAInstallationEnabled = false;
                                        this.SPAInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                                    }
                                }
                                break;
                            // An upgradeable SPA creates a new server InstallationManager and
                            // reads its ServerMetaInstallerComponent. A server version installed
                            // but not current disables the tile with the upgrade text; the current
                            // version installed disables it with the unavailable text; no server
                            // product at all enables an SPA-only upgrade.
                            case InstallState.Upgradeable:
                                {
                                    if (spaComponentGroup.CanInstallOnThisMachine())
                                    {
                                        var serverManager = new InstallationManager(ProductName.Server);
                                        var serverMic = serverManager.GetComponent<ServerMetaInstallerComponent>();
                                        bool fDelegatedSiteUpgrade = serverMic.AVersionIsInstalled && !serverMic.AlreadyInstalled;
                                        if (fDelegatedSiteUpgrade)
                                        {
                                            this.SPAInstallationEnabled = false;
                                            this.SPAInstallationDescription = PageStrings.InstallationOptions_Button_Description_Upgrade;
                                        }
                                        else
                                        {
                                            if (serverMic.AVersionIsInstalled)
                                            {
                                                this.SPAInstallationEnabled = false;
                                                this.SPAInstallationDescription = PageStrings.InstallationOptions_Button_Description_Unavailable;
                                            }
                                            else
                                            {
                                                this.SPAInstallationEnabled = true;
                                                this.SPAInstallationDescription = PageStrings.InstallationOptions_Description_Upgrade;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        this.SPAInstallationEnabled = false;
                                        this.SPAInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                                    }
                                }
                                break;
                            // Other states disable the tile and leave the description unchanged.
                            default: //Component group not applicable for current compoenent status
                                {
                                    this.SPAInstallationEnabled = false;
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detects the SR server installation features.
        /// </summary>
        protected virtual void DetectPreinstalledObrotroSRFeatures()
        {
            // SR has its own manager and meta-installer component; a newer installed version
            // disables the tile, and that is the only disabled outcome in this method.
            this.SRInstallationTitle = PageStrings.InstallationOptions_Button_SR_Title;
            
            var mic = _SRManager.GetComponent<MetaInstallerComponent>();
            if (mic.InstalledProductVersion == ProductVersion.UnknownNewer)
            {
                this.SRInstallationEnabled = false;
                this.SRInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.NewerVersionDetected;
            }
            else
            {
                // Three throwaway groups cover server, agent and player. Their states are queried
                // here rather than cached in fields.
                SRServerComponentGroup tempSRServerGroup = new SRServerComponentGroup(_SRManager);
                SRAgentComponentGroup tempSRAgentGroup = new SRAgentComponentGroup(_SRManager);
                SRPlayerComponentGroup tempSRPlayerGroup = new SRPlayerComponentGroup(_SRManager);

                InstallState srServerComponentGroupState = tempSRServerGroup.InstallationStatus(false);
                InstallState srAgentComponentGroupState = tempSRAgentGroup.InstallationStatus(false);
                InstallState srPlayerComponentGroupState = tempSRPlayerGroup.InstallationStatus(false);

                // Installable when any one of the three groups can install on this machine.
                bool isInstallable = tempSRServerGroup.CanInstallOnThisMachine() 
                        || tempSRAgentGroup.CanInstallOnThisMachine() 
                        || tempSRPlayerGroup.CanInstallOnThisMachine();

                // The tile stays enabled in this branch; only the description varies. Even the
                // unsupported message leaves it clickable, so InstallSRCommandHandler's OS list
                // decides what a click does.
                this.SRInstallationEnabled = true;

                if (!isInstallable)
                {
                    this.SRInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                }
                else
                {
                    // Description precedence: all three NotInstalled gives an empty description;
                    // otherwise any Upgradeable gives the upgrade text; otherwise the modify text.
                    // Example: server Installed, agent Upgradeable, player NotInstalled gives
                    // upgrade; server Installed with the other two NotInstalled gives modify.
                    if (srServerComponentGroupState == InstallState.NotInstalled &&
                        srAgentComponentGroupState == InstallState.NotInstalled &&
                        srPlayerComponentGroupState == InstallState.NotInstalled)
                    {
                        this.SRInstallationDescription = string.Empty;
                    }
                    else if (srServerComponentGroupState == InstallState.Upgradeable ||
                             srPlayerComponentGroupState == InstallState.Upgradeable ||
                             srAgentComponentGroupState == InstallState.Upgradeable)
                    {
                        this.SRInstallationDescription = PageStrings.InstallationOptions_Description_Upgrade;
                    }
                    else
                    {
                        this.SRInstallationDescription = PageStrings.InstallationOptions_SR_Description_Modify;
                    }
                }
            }
        }

        /// <summary>
        /// Detects the Wem agent preinstalled features.
        /// </summary>
        protected virtual void DetectPreinstalledWemAgentFeatures()
        {
            // The agent product's MSI upgrade code, used to find an installed agent. The media
            // version comes from the version text file under WemInstallerPath.
            const string upgradeCode = @"{DBB80B03-2690-42D5-8AA3-24E32A4A314B}";
            MsiVersion agentVersion = CoreUtilities.ReadVersionTxt(WemInstallerPath, WemAgentVersionFile);

            string installedKey;
            uint index = 0;
            MsiVersion installedProductVersion = MsiVersion.Min;
            // Only the first related product (index 0) is read. MsiVersion.Min stays in place when
            // none is installed.
            if ((installedKey = Msi.EnumRelatedProducts(upgradeCode, index)) != null)
            {
                Msi.GetInstalledProductVersion(installedKey, out installedProductVersion);
            }

            WemAgentInstallationTitle = PageStrings.InstallationOptions_Button_WemAgent_Title;
            // Enabled starts as the VDA OS test and is then read back through the property in the
            // branch below.
            WemAgentInstallationEnabled = CoreUtilities.IsVdaOS || CoreUtilities.IsVdaServerOS;

            // On an OS that is neither a VDA workstation nor a VDA server OS, the tile is switched
            // back to enabled with the unsupported message. InstallWemAgentCommandHandler makes
            // the same OS test and opens OsRemovalLink.
            if (!WemAgentInstallationEnabled)
            {
                WemAgentInstallationEnabled = true;
                WemAgentInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
            }
            else if (!installedProductVersion.Equals(MsiVersion.Min))
            {
                // With an agent installed, its version is compared with the media version.
                // Example: installed 2.1 with media 2.1 gives modify, 2.0 with 2.1 gives upgrade,
                // and 2.2 with 2.1 disables the tile as newer. With no agent installed none of
                // these branches runs, so the tile stays enabled and no description is set.
                if (installedProductVersion.Equals(agentVersion))
                {
                    WemAgentInstallationDescription = PageStrings.InstallationOptions_Button_WemAgent_Description_Modify;
                }
                else if (installedProductVersion > agentVersion)
                {
                    WemAgentInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.NewerVersionDetected;
                    WemAgentInstallationEnabled = false;
                }
                else
                {
                    WemAgentInstallationDescription = PageStrings.InstallationOptions_Description_Upgrade;
                }
            }
        }

        /// <summary>
        /// Detects the Obrotro License Server featrue
        /// </summary>
        protected virtual void DetectPreinstalledObrotroLicenseServerFeatures()
        {
            // Builds its own license-server group and queries it with argument true, unlike the
            // cached states that use false. That fresh state drives the switch below.
            var licenseServerCG = new LicenseServerComponentGroup(_serverManager);

            var mic = _serverManager.GetComponent<MetaInstallerComponent>();
            bool isNewer = mic.InstalledProductVersion == ProductVersion.UnknownNewer;

            InstallState licenseServerState = licenseServerCG.InstallationStatus(true);
            this.ObrotroLicenseServerInstallationTitle = PageStrings.InstallationOptions_Button_LicenseServerTitle;

            // A supported workstation OS disables the tile before the newer-version check, so such
            // machines always see the invalid-OS text here.
            if (CoreUtilities.SupportedWorkstationOS)
            {
                //For custom workstation OS, license server is disable
                ObrotroLicenseServerInstallationEnabled = false;
                ObrotroLicenseServerInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
            }
            else if (isNewer)
            {
                ObrotroLicenseServerInstallationEnabled = false;
                ObrotroLicenseServerInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.NewerVersionDetected;
            }
            else
            {
                switch (licenseServerState)
                {
                    case InstallState.Installed:
                        {
                            ObrotroLicenseServerInstallationEnabled = false;
                            ObrotroLicenseServerInstallationDescription = PageStrings.InstallationOptions_AlreadyInstalled;
                        }
                        break;
                    // Missing or corrupt requires both group installability and
                    // CoreUtilities.IsServerOS. The upgrade block tests four cached controller
                    // states plus this method's fresh licenseServerState; unlike
                    // IsAnyControllerComponentGroupUpgradeable, it leaves out the SPA state.
                    case InstallState.NotInstalled:
                    case InstallState.Corrupt:
                        {
                            if (licenseServerCG.CanInstallOnThisMachine() && CoreUtilities.IsServerOS)
                            {
                                if (_serverUpgrading
                                    && (_brokerServicesComponentGroupState == InstallState.Upgradeable
                                        || _managementConsoleComponentGroupState == InstallState.Upgradeable
                                        || _webStudioComponentGroupState == InstallState.Upgradeable
                                        || _dmcComponentGroupState == InstallState.Upgradeable
                                        || licenseServerState == InstallState.Upgradeable))
                                {
                                    ObrotroLicenseServerInstallationEnabled = false;
                                    ObrotroLicenseServerInstallationDescription = PageStrings.InstallationOptions_Button_Description_Unavailable;
                                }
                                else
                                {
                                    ObrotroLicenseServerInstallationEnabled = true;
                                    ObrotroLicenseServerInstallationDescription = string.Empty;
                                }
                            }
                            else //Since this component can be installed even on Server OS
                                if (InstallationEnvironment.IsServerOS)
                                {
                                    ObrotroLicenseServerInstallationEnabled = true;
                                    ObrotroLicenseServerInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                                }
                                else
                                {
                                    ObrotroLicenseServerInstallationEnabled = false;
                                    ObrotroLicenseServerInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                                }
                        }
                        break;
                    // Upgradeable with installability shows a disabled tile with the upgrade text.
                    // Without installability the same server/workstation split applies as in the
                    // missing case.
                    case InstallState.Upgradeable:
                        {
                            if (licenseServerCG.CanInstallOnThisMachine())
                            {
                                ObrotroLicenseServerInstallationEnabled = false;
                                ObrotroLicenseServerInstallationDescription = PageStrings.InstallationOptions_Button_Description_Upgrade;
                            }
                            else //Since this component can be installed even on Server OS
                                if (InstallationEnvironment.IsServerOS)
                                {
                                    ObrotroLicenseServerInstallationEnabled = true;
                                    ObrotroLicenseServerInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                                }
                                else
                                {
                                    ObrotroLicenseServerInstallationEnabled = false;
                                    ObrotroLicenseServerInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                                }
                        }
                        break;
                    // Other states disable the tile and keep the earlier description.
                    default: //Component group not applicable for current compoenent status
                        {
                            ObrotroLicenseServerInstallationEnabled = false;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Detects the Obrotro StoreFront featrue
        /// </summary>
        protected virtual void DetectPreinstalledObrotroStoreFrontFeatures()
        {
            // No newer-version gate and no pending-upgrade block here. Only the group's
            // installability and its own freshly queried state decide.
            var storeFrontCG = new StoreFrontComponentGroup(_serverManager);

            this.ObrotroStoreFrontInstallationTitle = PageStrings.InstallationOptions_Button_ObrotroStoreFront_Title;
            
            if (!storeFrontCG.CanInstallOnThisMachine())
            {
                if (InstallationEnvironment.IsServerOS)
                {
                    ObrotroStoreFrontInstallationEnabled = true;
                    ObrotroStoreFrontInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                }
                else
                {
                    ObrotroStoreFrontInstallationEnabled = false;
                    ObrotroStoreFrontInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                }
            }
            else
            {
                // Unlike the Director and web studio tiles, an upgradeable StoreFront stays
                // enabled and offers the upgrade directly, and corrupt is treated like not
                // installed.
                InstallState storeFrontState = storeFrontCG.InstallationStatus(false);
                switch (storeFrontState)
                {
                    case InstallState.Installed:
                        {
                            ObrotroStoreFrontInstallationEnabled = false;
                            ObrotroStoreFrontInstallationDescription = PageStrings.InstallationOptions_AlreadyInstalled;
                        }
                        break;
                    case InstallState.NotInstalled:
                    case InstallState.Corrupt:
                        {
                            ObrotroStoreFrontInstallationEnabled = true;
                            ObrotroStoreFrontInstallationDescription = string.Empty;
                        }
                        break;
                    case InstallState.Upgradeable:
                        {
                            ObrotroStoreFrontInstallationEnabled = true;
                            ObrotroStoreFrontInstallationDescription = PageStrings.InstallationOptions_Description_Upgrade;
                        }
                        break;
                    default: //Component group not applicable for current compoenent status
                        {
                            ObrotroStoreFrontInstallationEnabled = false;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Detect the Obrotro WebStudio server installation features.
        /// </summary>
        protected virtual void DetectPreinstalledObrotroWebStudioFeatures()
        {
            // Same decision tree as the Director detector, using webStudioComponentGroup and its
            // cached state.
            var mic = _serverManager.GetComponent<MetaInstallerComponent>();
            bool isNewer = mic.InstalledProductVersion == ProductVersion.UnknownNewer;

            ObrotroWebStudioInstallationTitle = PageStrings.InstallationOptions_Button_ObrotroWebStudio_Title;
            
            if (isNewer)
            {
                ObrotroWebStudioInstallationEnabled = false;
                ObrotroWebStudioInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.NewerVersionDetected;
            }
            else
            {
                if (!CoreUtilities.IsServerOS || !webStudioComponentGroup.CanInstallOnThisMachine())
                {
                    if (InstallationEnvironment.IsServerOS)
                    {
                        ObrotroWebStudioInstallationEnabled = true;
                        ObrotroWebStudioInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                    }
                    else
                    {
                        ObrotroWebStudioInstallationEnabled = false;
                        ObrotroWebStudioInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                    }
                }
                else
                {
                    // Installed disables the tile; missing or corrupt installs unless a controller
                    // upgrade is pending; upgradeable is shown disabled with the upgrade text.
                    switch (_webStudioComponentGroupState)
                    {
                        case InstallState.Installed:
                            {
                                ObrotroWebStudioInstallationEnabled = false;
                                ObrotroWebStudioInstallationDescription = PageStrings.InstallationOptions_AlreadyInstalled;
                            }
                            break;
                        case InstallState.NotInstalled:
                        case InstallState.Corrupt:
                            {
                                if (webStudioComponentGroup.CanInstallOnThisMachine())
                                {
                                    // Example: an older server product installed (_serverUpgrading
                                    // true) with the broker group Upgradeable makes a
                                    // not-installed web studio show the unavailable text.
                                    if (_serverUpgrading && IsAnyControllerComponentGroupUpgradeable)
                                    {
                                        ObrotroWebStudioInstallationEnabled = false;
                                        ObrotroWebStudioInstallationDescription = PageStrings.InstallationOptions_Button_Description_Unavailable;
                                    }
                                    else
                                    {
                                        ObrotroWebStudioInstallationEnabled = true;
                                        ObrotroWebStudioInstallationDescription = string.Empty;
                                    }
                                }
                                else
                                {
                                    ObrotroWebStudioInstallationEnabled = false;
                                    ObrotroWebStudioInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                                }
                            }
                            break;
                        case InstallState.Upgradeable:
                            {
                                if (webStudioComponentGroup.CanInstallOnThisMachine())
                                {
                                    ObrotroWebStudioInstallationEnabled = false;
                                    ObrotroWebStudioInstallationDescription = PageStrings.InstallationOptions_Button_Description_Upgrade;
                                }
                                else
                                {
                                    ObrotroWebStudioInstallationEnabled = false;
                                    ObrotroWebStudioInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                                }
                            }
                            break;
                        default: //Component group not applicable for current compoenent status
                            {
                                ObrotroWebStudioInstallationEnabled = false;
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Detects the console installation features.
        /// </summary>
        protected virtual void DetectPreinstalledConsoleFeatures()
        {
            // The console tile has no server-OS requirement. When managementConsoleComponentGroup
            // cannot install, the tile stays enabled with the unsupported message on any OS, and
            // InstallDesktopStudioCommandHandler then decides by OS version and architecture.
            var mic = _serverManager.GetComponent<MetaInstallerComponent>();
            bool isNewer = mic.InstalledProductVersion == ProductVersion.UnknownNewer;

            ObrotroStudioInstallationTitle = PageStrings.InstallationOptions_Button_Console_Title;
            
            if (isNewer)
            {
                ObrotroStudioInstallationEnabled = false;
                ObrotroStudioInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.NewerVersionDetected;
            }
            else
            {
                if (!managementConsoleComponentGroup.CanInstallOnThisMachine())
                {
                    ObrotroStudioInstallationEnabled = true;
                    ObrotroStudioInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                }
                else
                {
                    // Switches on the console state cached by the constructor worker.
                    switch (_managementConsoleComponentGroupState)
                    {
                        case InstallState.Installed:
                            {
                                ObrotroStudioInstallationEnabled = false;
                                ObrotroStudioInstallationDescription = PageStrings.InstallationOptions_AlreadyInstalled;
                            }
                            break;
                        case InstallState.NotInstalled:
                        case InstallState.Corrupt:
                            {
                                if (managementConsoleComponentGroup.CanInstallOnThisMachine())
                                {
                                    // A pending controller upgrade blocks a fresh console install,
                                    // the same rule as the Director and web studio tiles.
                                    if (_serverUpgrading && IsAnyControllerComponentGroupUpgradeable)
                                    {
                                        ObrotroStudioInstallationEnabled = false;
                                        ObrotroStudioInstallationDescription = PageStrings.InstallationOptions_Button_Description_Unavailable;
                                    }
                                    else
                                    {
                                        ObrotroStudioInstallationEnabled = true;
                                        ObrotroStudioInstallationDescription = string.Empty;
                                    }
                                }
                                else
                                {
                                    ObrotroStudioInstallationEnabled = false;
                                    ObrotroStudioInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                                }
                            }
                            break;
                        // Upgradeable console: on a supported workstation OS it stays enabled, and
                        // its description is set to the servers-upgrade column title text;
                        // elsewhere it is disabled with the upgrade description.
                        case InstallState.Upgradeable:
                            {
                                if (managementConsoleComponentGroup.CanInstallOnThisMachine())
                                {
                                    if (CoreUtilities.SupportedWorkstationOS)
                                    {
                                        ObrotroStudioInstallationEnabled = true;
                                        ObrotroStudioInstallationDescription = PageStrings.InstallationOptions_ColumnTitle_Servers_Upgrade;
                                    }
                                    else
                                    {
                                        ObrotroStudioInstallationEnabled = false;
                                        ObrotroStudioInstallationDescription = PageStrings.InstallationOptions_Button_Description_Upgrade;
                                    }
                                }
                                else
                                {
                                    ObrotroStudioInstallationEnabled = false;
                                    ObrotroStudioInstallationDescription = PageStrings.InstallationOptions_InvalidOS;
                                }
                            }
                            break;
                        default: //Component group not applicable for current compoenent status
                            {
                                ObrotroStudioInstallationEnabled = false;
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Detect the VDA installation features.
        /// </summary>
        protected virtual void DetectPreinstalledVdaFeatures()
        {
            // Reads the VDA meta-installer component from _vdaManager; UnknownNewer disables both
            // VDA tiles.
            var mic = _vdaManager.GetComponent<MetaInstallerComponent>();
            bool isNewer = mic.InstalledProductVersion == ProductVersion.UnknownNewer;

            // The VDA setup executable must be in the running assembly's directory. A miss is
            // logged once here and affects both tiles.
            var aDvdOrNetworkPath = new FileInfo(Assembly.GetExecutingAssembly().Location);

            bool canInstallMetainstaller = aDvdOrNetworkPath.Directory != null && File.Exists(Path.Combine(aDvdOrNetworkPath.Directory.FullName, XenDesktopVdaSetup));

            if (!canInstallMetainstaller)
            {
                Log.TraceErr("Could not find '{0}'", XenDesktopVdaSetup);
            }

            this.VdaInstallationTitle = PageStrings.InstallationOptions_Button_VDAVDI_Title;

            // The server-VDA title depends on CoreUtilities.IsAppServerClientCapable; the same
            // flag picks the description family in the server-VDA branch below.
            if (!CoreUtilities.IsAppServerClientCapable)
            {
                this.VdaForServerInstallationTitle = PageStrings.InstallationOptions_Button_VDARDS_Title;
            }
            else
            {
                this.VdaForServerInstallationTitle = PageStrings.InstallationOptions_Button_VDAW10E_Title;
            }

            // disable the tile but give a message
            this.VdaInstallationEnabled = (CoreUtilities.IsVdaOS && !isNewer) && canInstallMetainstaller;

            // Enabled requires a VDA workstation OS, no newer version and the setup file on the
            // media. When it is disabled, the description is chosen in this order: newer version,
            // missing media, then OS version. Several OS cases turn the tile back on with a
            // warning so that InstallVdaCommandHandler can open OsRemovalLink.
            if (!this.VdaInstallationEnabled)
            {
                if (isNewer)
                {
                    this.VdaInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.NewerVersionDetected;
                }
                else
                {
                    if (!canInstallMetainstaller)
                    {
                        // Even without the setup file, an unsupported Windows 10 gets an enabled
                        // tile with the x86-unsupported message instead of the missing-media text.
                        if (InstallationEnvironment.OSVersion == OS.win10 && !CoreUtilities.IsSupportedWin10)
                        {
                            this.VdaInstallationEnabled = true;
                            this.VdaInstallationDescription = PageStrings.InstallationOptions_Win10x86UnsupportedOSMessage;
                        }
                        else
                        {
                            this.VdaInstallationDescription = PageStrings.InstallationOptions_MetainstallerNotFoundOnMedia;
                        }
                    }
                    else
                    {
                        // Setup file present but not a VDA OS. win2K/winXp and win7/win8 re-enable
                        // the tile with warning texts. win10 re-enables it when 32-bit or not
                        // supported. A supported win10, or any other OS, stays disabled with the
                        // invalid-VDA-OS description. Example: 32-bit win10 is tested before
                        // IsSupportedWin10, so it shows the x86 message.
                        switch (InstallationEnvironment.OSVersion)
                        {
                            case OS.win2K:
                            case OS.winXp:
                                this.VdaInstallationEnabled = true;
                                this.VdaInstallationDescription = PageStrings.InstallationOptions_XPVdaMessage;
                                break;
                            case OS.win10:
                                if (InstallationEnvironment.IsX86())
                                {
                                    this.VdaInstallationEnabled = true;
                                    this.VdaInstallationDescription = PageStrings.InstallationOptions_Win10x86UnsupportedOSMessage;
                                }
                                else if (CoreUtilities.IsSupportedWin10)
                                {
                                    this.VdaInstallationDescription = PageStrings.InstallationOptions_Button_VDA_Description_InvalidVdaOSDescription;
                                }
                                else
                                {
                                    this.VdaInstallationEnabled = true;
                                    this.VdaInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                                }
                                break;
                            case OS.win7:
                            case OS.win8:
                                this.VdaInstallationEnabled = true;
                                this.VdaInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                                break;
                            default:
                                this.VdaInstallationDescription = PageStrings.InstallationOptions_Button_VDA_Description_InvalidVdaOSDescription;
                                break;
                        }
                    }
                }
            }
            else
            {
                //Check if VDA is already installed
                var vdaComponentGroup = new XdsComponentGroup(_vdaManager);
                // Enabled path: a fresh XdsComponentGroup state picks the upgrade, modify or
                // install text. Upgradeable also switches WorkstationsHeader to its upgrade title.
                InstallState vdaComponentGroupState = vdaComponentGroup.InstallationStatus();

                switch (vdaComponentGroupState)
                {
                    case InstallState.Upgradeable:
                        this.VdaInstallationDescription = PageStrings.InstallationOptions_Button_VDAVDI_Description_Upgrade;
                        WorkstationsHeader = PageStrings.InstallationOptions_ColumnTitle_Workstations_Upgrade;
                        break;
                    case InstallState.Installed:
                        this.VdaInstallationDescription = PageStrings.InstallationOptions_Button_VDAVDI_Description_Modify;
                        break;
                    default:
                        this.VdaInstallationDescription = PageStrings.InstallationOptions_Button_VDAVDI_Description_Install;
                        break;
                }
            }

            // disable the tile but give a message
            this.VdaForServerInstallationEnabled = (CoreUtilities.IsVdaServerOS && !isNewer) && canInstallMetainstaller;
            // Same gate using CoreUtilities.IsVdaServerOS. If disabled, the reasons are checked as
            // newer version, then missing media. With media present, a non-server-VDA OS
            // re-enables the tile with the unsupported message, matching
            // InstallVdaForServerCommandHandler, which opens OsRemovalLink in that case.
            if (!this.VdaForServerInstallationEnabled)
            {
                if (isNewer)
                {
                    this.VdaForServerInstallationDescription = Obrotro.MetaInstaller.Properties.Resources.NewerVersionDetected;
                }
                else
                {
                    if (!canInstallMetainstaller)
                    {
                        this.VdaForServerInstallationDescription = PageStrings.InstallationOptions_MetainstallerNotFoundOnMedia;
                    }
                    else
                    {
                        if (!CoreUtilities.IsVdaServerOS)
                        {
                            this.VdaForServerInstallationEnabled = true;
                            this.VdaForServerInstallationDescription = PageStrings.InstallationOptions_UnsupportedOSMessage;
                        }
                        else
                        {
                            this.VdaForServerInstallationDescription = PageStrings.InstallationOptions_Button_VDA_Description_InvalidVdaOSDescription;
                        }
                    }
                }

            }
            else
            {
                //Check if VDA is already installed
                var vdaComponentGroup = new RdsComponentGroup(_vdaManager);
                // The RdsComponentGroup state picks the upgrade, modify or install text, each in
                // two variants chosen by IsAppServerClientCapable. Upgradeable sets
                // WorkstationsHeader, not ServersHeader, to the upgrade title.
                InstallState vdaComponentGroupState = vdaComponentGroup.InstallationStatus();

                switch (vdaComponentGroupState)
                {
                    case InstallState.Upgradeable:
                        if (!CoreUtilities.IsAppServerClientCapable)
                            this.VdaForServerInstallationDescription = PageStrings.InstallationOptions_Button_VDARDS_Description_Upgrade;
                        else
                            this.VdaForServerInstallationDescription = PageStrings.InstallationOptions_Button_VDAW10E_Description_Upgrade;
                        WorkstationsHeader = PageStrings.InstallationOptions_ColumnTitle_Workstations_Upgrade;
                        break;
                    case InstallState.Installed:
                        if (!CoreUtilities.IsAppServerClientCapable)
                            this.VdaForServerInstallationDescription = PageStrings.InstallationOptions_Button_VDARDS_Description_Modify;
                        else
                            this.VdaForServerInstallationDescription = PageStrings.InstallationOptions_Button_VDAW10E_Description_Modify;
                        break;
                    default:
                        if (!CoreUtilities.IsAppServerClientCapable)
                            this.VdaForServerInstallationDescription = PageStrings.InstallationOptions_Button_VDARDS_Description_Install;
                        else
                            this.VdaForServerInstallationDescription = PageStrings.InstallationOptions_Button_VDAW10E_Description_Install;
                        break;
                }
            }
        }

        /// <summary>
        /// Launches the App and close.
        /// close the window after couple of seconds
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="fullPathGiven">if set to <c>true</c> [full path given].</param>
        protected void LaunchAppAndClose(string appName, string parameters = null, bool fullPathGiven = false)
        {
            // All ten popups are hidden first. Each popup view model must already exist; the
            // constructor creates them before the worker starts.
            this.ObrotroDirectorMoreInfoViewModel.IsVisible = false;
            this.ObrotroLicenseServerMoreInfoViewModel.IsVisible = false;
            this.ObrotroStoreFrontMoreInfoViewModel.IsVisible = false;
            this.ObrotroStudioMoreInfoViewModel.IsVisible = false;
            this.ObrotroWebStudioMoreInfoViewModel.IsVisible = false;
            this.PrintServerMoreInfoViewModel.IsVisible = false;
            this.ObrotroUserCredentialMoreInfoViewModel.IsVisible = false;
            this.ObrotroSPAMoreInfoViewModel.IsVisible = false;
            this.ObrotroSRMoreInfoViewModel.IsVisible = false;
            this.WemAgentMoreInfoViewModel.IsVisible = false;
            //Disable the ui before installation
            IsEnabled = false;
            // From here any exception, including a missing assembly directory, goes to the catch
            // below, which reports it and restores the window through DisableSpinners.
            try
            {
                string appPath;

                // With fullPathGiven, appName is used as is. Otherwise it is resolved against the
                // running assembly's directory, the same place the detectors look for the setup
                // files.
                if (fullPathGiven)
                {
                    appPath = appName;
                }
                else
                {
                    var aDvdOrNetworkPath = new FileInfo(Assembly.GetExecutingAssembly().Location);
                    if (aDvdOrNetworkPath.Directory != null)
                    {
                        appPath = Path.Combine(aDvdOrNetworkPath.Directory.FullName, appName);
                    }
                    else
                    {
                        throw new Exceptions.MetaInstallerException("Could not locate executable.", "SourcePathNotFound");
                    }
                }
                // skip adding these params if the installer to be launched is a store front or Wem agent installer which doesnt accept these parameters
                if (!appName.Contains(StoreFrontComponent.StoreFrontInstallerPath) && !appName.Contains(WemAgentFolder))
                {
                    // adding no splash screen parameter and of controller or vda thru autorun, add /xenapp or /xendesktop accordingly
                    parameters += " /NOSPLASHSCREEN";

                    // The switches are skipped when appName contains the StoreFront installer path
                    // or WemAgentFolder; the test uses appName, not the resolved appPath. A null
                    // parameters value concatenates as empty, so null becomes the splash switch
                    // followed by one of two application-type switches chosen from
                    // MetaInstallerApplication.ApplicationType.
                    if (MetaInstallerApplication.ApplicationType == MetaInstallerApplication.MetainstallerApplicationType.XA)
                        parameters += " /XENAPP";
                    else
                        parameters += " /XENDESKTOP";
                }

                // launch the app to install it
                if (!CoreUtilities.RunProcessAsync(appPath, parameters, true, ProcessWindowStyle.Hidden))
                {
                    // A false return means the process did not start. The window is restored, no
                    // lock-file wait begins, and the window stays open.
                    DisableSpinners();
                    return;
                }

                // create a waiting lock file,  then monitor it until the process finishes
                var backgroundWorker = new BackgroundWorker();
                // The wait runs on a second worker. It creates an empty lock file in the common
                // application data folder and polls every 200 ms while the file exists, at most 50
                // times, about 10 seconds in all. count-- is a post-decrement, so the test sees 50
                // down to 1. The loop also stops early once Application.Current is null.
                backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs args)
                {
                    string lockFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotro AutoRun Waiting");
                    try
                    {
                        // The stream from File.Create is closed at once, so the file exists
                        // without this process holding it open.
                        File.Create(lockFile).Close();
                        int count = 50;
                        while (File.Exists(lockFile) && 0 < count--)
                        {
                            Thread.Sleep(200);
                            // AutoRun auto-closing?
                            if (Application.Current == null) break;
                        }
                    }
                    catch (Exception e)
                    {
                        // If the lock file cannot be created, Close is called straight from the
                        // worker thread without any wait.
                        Log.TraceErr("Error creating lock file. {0}", e.Message);
                        Close();
                    }
                };
                // After the wait, the window closes only if the application object still exists.
                // If it went away during the wait, nothing more happens.
                backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs args)
                {
                    //AutoRun auto-closing?
                    if (Application.Current != null)
                    {
                        Close();
                    }
                };
                backgroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // The failure text is built from the app name and the exception message, then the
                // full-stop string is appended unless the text already ends with it. Example: with
                // a full stop of '.', a message ending in 'denied' gets '.' appended, while one
                // ending in 'denied.' is left as is.
                string failedMessage = String.Format(CultureInfo.CurrentCulture, PageStrings.InstallationOptions_FailedToStartApplication, appName, ex.Message);
                if (!failedMessage.Substring(failedMessage.Length - PageStrings.AutoRunMicrosoftMessageFullStop.Length, PageStrings.AutoRunMicrosoftMessageFullStop.Length).Equals(PageStrings.AutoRunMicrosoftMessageFullStop))
                {
                    failedMessage += PageStrings.AutoRunMicrosoftMessageFullStop;
                }
                CoreUtilities.ReportError(failedMessage);
                // The launch did not start, so every spinner is cleared and the window is
                // re-enabled for another choice.
                DisableSpinners();
            }
        }

        /// <summary>
        /// Closes the View.
        /// </summary>
        public virtual void Close()
        {
            // Raises Closing with this view model as the sender; with no subscriber nothing
            // happens. It is called from the lock-file worker's completion and error paths.
            if (null != Closing)
                Closing(this, new EventArgs());
        }

        /// <summary>
        /// Disables the spinners.
        /// </summary>
        protected void DisableSpinners()
        {
            // Re-enables the window and clears the launching flag of every tile, not only the one
            // that launched. It is called when a launch does not start or throws.
            IsEnabled = true;
            this.PrintServerInstallationLaunching = false;
            this.UserCredentialInstallationLaunching = false;
            this.SPAInstallationLaunching = false;
            this.SRInstallationLaunching = false;
            this.VdaInstallationLaunching = false;
            this.VdaForServerInstallationLaunching = false;
            this.DdcInstallationLaunching = false;
            this.ObrotroStudioInstallationLaunching = false;
            this.ObrotroDirectorInstallationLaunching = false;
            this.ObrotroLicenseServerInstallationLaunching = false;
            this.ObrotroStoreFrontInstallationLaunching = false;
            this.ObrotroWebStudioInstallationLaunching = false;
            this.WemAgentInstallationLaunching = false;
        }

        public event EventHandler<EventArgs> Closing;
    }
}

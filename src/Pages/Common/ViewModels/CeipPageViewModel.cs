/*
 * Drives the wizard page that offers to enable telemetry uploads once the base installation has
 * run. On activation it may restore the telemetry service's start type from user preferences,
 * checks that the service exists and runs, and, depending on the install result, either stays on
 * the page or jumps to the next one. The user can tick the collect-info box and connect through a
 * credentials dialog, which stores an identity token and raises OnConnected. On Next or Finish,
 * PageValidate uses that token to configure uploads, or disables periodic uploads when the box is
 * clear, recording package events for each outcome. The fields Connected, CollectInfoChecked,
 * _alreadyEnabled and _identitytoken carry state from the credentials dialog to validation, so the
 * dialog must succeed before an enable can happen.
 */
using System;
using System.Windows.Input;
using Obrotro.Console.CommonControls;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller.Analytics;
using Obrotro.MetaInstaller.Components;
using Obrotro.MetaInstaller.WizardFramework;
using Microsoft.Practices.Unity;
using System.ServiceProcess;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    using UI.Common.Commands;

    using Resources;

    public class CeipPageViewModel : BasePageViewModel
    {
        private bool _collectInfoChecked;
        private bool _connected;
        /// <summary>
        /// Set after an enable so a repeated validate does not configure uploads again; cleared by
        /// a new connection or by disabling.
        /// </summary>
        private bool _alreadyEnabled;
        /// <summary>
        /// Filled only when the credentials dialog returns true, and read in PageValidate to obtain
        /// the upload token.
        /// </summary>
        private string _identitytoken;
        private bool _serviceStopped;
        private bool _serviceInstalled;

        public bool ServiceStopped
        {
            get
            {
                return _serviceStopped;
            }

            set
            {
                OnPropertyChanged(ref _serviceStopped, value, () => ServiceStopped);
            }
        }

        public bool ServiceInstalled
        {
            get
            {
                return _serviceInstalled;
            }

            set
            {
                OnPropertyChanged(ref _serviceInstalled, value, () => ServiceInstalled);
            }
        }

        /// <summary>
        /// Changes run CollectInfoCheckedChanged through the handler registered in the constructor,
        /// which recomputes whether Next is allowed.
        /// </summary>
        public bool CollectInfoChecked
        {
            get
            {
                return _collectInfoChecked;
            }

            set
            {
                OnPropertyChanged(ref _collectInfoChecked, value, () => CollectInfoChecked);
            }
        }

        /// <summary>
        /// Becomes true only after a successful credentials dialog and false after a cancelled one.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _connected;
            }

            set
            {
                OnPropertyChanged(ref _connected, value, () => Connected);
            }
        }

        public ICommand CredentialsCommand { get; private set; }
        /// <summary>
        /// Passed to the message dialog in CredentailsExecute, so the view must set it before the
        /// credentials command runs.
        /// </summary>
        public IDialogHost CrdentialsDialogHost { get; set; }

        public ICommand LearnMoreCommand { get; private set; }

        public CeipPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.CEIPPage_PageTitle;
            NavigationTitle = PageStrings.CEIPPage_NavigationTitle;
            CollectInfoChecked = false;
            NextButtonEnabled = true;
            Connected = false;
            ServiceStopped = false;
            ServiceInstalled = false;
            CredentialsCommand = new SimpleParameterCommand(CredentailsExecute, o => true);
            LearnMoreCommand = new SimpleParameterCommand(LearnMoreExecute, o => true);
            Enabled = BaseDataModel.CeipConfigure;
            // Enabled follows BaseDataModel.CeipConfigure both at construction and on every later
            // change of that property.
            RegisterOnPropertyChangedHandler(() => BaseDataModel.CeipConfigure, () => { Enabled = BaseDataModel.CeipConfigure; });
            // Registered after the initial assignments, so setting CollectInfoChecked to false
            // above does not run the handler; NextButtonEnabled is set explicitly instead.
            RegisterOnPropertyChangedHandler(() => CollectInfoChecked, CollectInfoCheckedChanged);
        }
       
        public void CollectInfoCheckedChanged()
        {
            // Next is allowed when connected or when the box is clear; e.g. box checked and
            // Connected false gives false, blocking Next until the user connects or unticks.
            NextButtonEnabled = Connected || (!CollectInfoChecked);
        }
        
        private void LearnMoreExecute(object obj)
        {
            CoreUtilities.OpenUrl(PageStrings.CEIPPage_LearnMore_Url);
        }

        private void CredentailsExecute(object obj)
        {
            var messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();
            var viewModel = new CredentialsViewModel(InstallationEnvironment.Container, PageStrings.Credentials_Title);
            // A true result means the user completed the credentials dialog; any other result is
            // treated as a cancel.
            if (messageDialog.Show(CrdentialsDialogHost, viewModel))
            {   
                _identitytoken = viewModel.IdentityToken;
                NextButtonEnabled = true;
                // Connected is set before CollectInfoChecked so the change handler fired by the
                // next line already sees Connected true and keeps Next enabled.
                Connected = true;
                CollectInfoChecked = true;
                // Cleared so the next validate configures uploads with the newly obtained token.
                _alreadyEnabled = false;
                if (OnConnected != null)
                {
                    OnConnected();
                }
            }
            else
            {
                // After a cancel Next stays available only if the box is clear.
                NextButtonEnabled = !CollectInfoChecked;
                Connected = false;
            }
        }

        public override Result PageActivate(WizardOperation action)
        {
            if (CoreUtilities.IsVdaMetaInstaller)
            {
                // Each preference entry is a "name;mode" string; the first entry containing the
                // telemetry service name is used and the loop stops after it, whether the restore
                // worked or threw.
                foreach (string str in InstallationEnvironment.UserPrefs.VdaServiceStartType)
                {
                    if (str.Contains(TelemetryServiceComponent.ServiceName))
                    {            
                        // E.g. "svc;Automatic" splits into ["svc", "Automatic"], and Enum.Parse
                        // turns the second part into ServiceStartMode.Automatic.
                        string[] serviceNameStartType = str.Split(';');
                        try
                        {
                            if (CoreUtilities.ChangeServiceStartType(serviceNameStartType[0], (ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), serviceNameStartType[1])))
                            {
                                Log.TraceMsg("Restoring service '{0}' Start Type to '{1}'", serviceNameStartType[0], serviceNameStartType[1]);
                            }                            
                            else
                            {
                                Log.TraceMsg("Did not restore service '{0}' Start Type to '{1}' ", serviceNameStartType[0], serviceNameStartType[1]);
                            }
                            
                            // start telemetry service when restoring 
                            CoreUtilities.StartService(TelemetryServiceComponent.ServiceName);                          
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log.TraceMsg("Unable to set service '{0}' StartType to '{1}', ignoring. Exception message was : '{2}'", serviceNameStartType[0], serviceNameStartType[1], ex.Message);
                            break;                            
                        }                                     
                    }
                }
            }

            // The event opened here is closed with a branch-specific status below.
            PkgEvent evServiceStatusCheck = Session.Controller.NewPkgEvent(PkgEventType.UIPageTransition, "check-srvc", ShortName);
            Log.TraceMsg("[ui]PageActivate:{0}={1} collectInfoChecked={2} SvcInstalled={4} SvcStopped={3}",ShortName, action, _collectInfoChecked, ServiceStopped, InstallationEnvironment.Manager.GetComponent<TelemetryServiceComponent>().AVersionIsInstalled);

            // ServiceStopped is derived from the running check only when the service exists.
            if (CoreUtilities.DoesServiceExist(TelemetryServiceComponent.ServiceName))
            {
                ServiceInstalled = true;
                ServiceStopped = !CoreUtilities.IsServiceRunning(TelemetryServiceComponent.ServiceName, 30);
            }
            // Without the service nothing can be configured, so the page marks it stopped and
            // moves on; PageValidate then returns early because ServiceInstalled is false.
            if (!ServiceInstalled)
            {
                Session.Controller.ClosePkgEvent(evServiceStatusCheck, StatusCodes.error, "not exists service:" + TelemetryServiceComponent.ServiceName);
                
                // since the telemetry service does not exists, jump to the next page
                ServiceStopped = true;
                Log.TraceMsg("Not setting up Call Home, Telemetry Service is not installed");
                JumpToNextPage();
            }
            else
            {
                // Only successful results keep the user on this page; a cancelled install jumps
                // straight on, and any other result logs the outcome and jumps on too.
                switch (BaseDataModel.Result)
                {
                    case InstallResult.Success:
                    case InstallResult.SuccessRebootRequired:
                        if (CoreUtilities.IsServiceRunning(TelemetryServiceComponent.ServiceName, 30))
                        {
                            ServiceStopped = false;
                            // Same rule as CollectInfoCheckedChanged, applied now that the service
                            // is confirmed running.
                            NextButtonEnabled = Connected || (!CollectInfoChecked);
                            Session.Controller.ClosePkgEvent(evServiceStatusCheck, StatusCodes.success, "active service:" + TelemetryServiceComponent.ServiceName + (Connected ? "-connected": "-disconnected"), Connected);

                        }
                        else
                        {
                            ServiceStopped = true;
                            // A stopped service cannot be configured, so Next is always allowed
                            // and PageValidate skips configuration.
                            NextButtonEnabled = true;
                            Session.Controller.ClosePkgEvent(evServiceStatusCheck, StatusCodes.warnServiceStopped, "not active service:" + TelemetryServiceComponent.ServiceName);
                        }

                        break;
                    case InstallResult.Cancelled:
                        JumpToNextPage();
                        break;
                    default:
                        Session.Controller.ClosePkgEvent(evServiceStatusCheck, StatusCodes.skipBaseInstallFail, "failed base install, skipping check:" + TelemetryServiceComponent.ServiceName);
                        evServiceStatusCheck = null;
                        Log.TraceMsg("Could not setup Call Home, Install result was {0}", BaseDataModel.Result.ToString());
                        JumpToNextPage();
                        break;
                }
            }

            // Cancel and Back are hidden on every path through activation, including those that
            // jumped to the next page.
            CancelVisible = false;
            BackVisible = false;
            Obrotro.MetaInstaller.UI.Common.Commands.SimpleParameterCommand.InvalidateRequerySuggested();
            if(OnPageActivate != null)
            {
                // Subscribers are notified after the page flags are set and before the base
                // activation runs.
                OnPageActivate();
            }
            return base.PageActivate(action);
        }

        public override Result PageValidate(WizardOperation action)
        {
            Log.TraceMsg("\tui\t PageValidate: {0}={1} collectInfo={2} Svc:Installed={3}, Stopped={4}, JumpNext={5}", ShortName, action, _collectInfoChecked, ServiceInstalled, ServiceStopped, JumpingToNextPage);

            // A jump in progress or a missing service skips all configuration and opens no package
            // event.
            if (JumpingToNextPage || !ServiceInstalled)
            {
                return base.PageValidate(action);
            }

            PkgEvent evServiceConfigure=null;
            // The configuration event is opened only for Next and Finish; for other actions it
            // stays null.
            if (action == WizardOperation.Next || action == WizardOperation.Finish)
            {
                evServiceConfigure = Session.Controller.NewPkgEvent("UIPcfgST", "confg-srvc", ShortName);
            }

            // A stopped service closes the event with its stopped-service status and leaves
            // configuration untouched.
            if (ServiceStopped)
            {
                Session.Controller.ClosePkgEvent(evServiceConfigure, 1062, "not active service:" + TelemetryServiceComponent.ServiceName);
                evServiceConfigure = null;
                return base.PageValidate(action);
            }

            try
            {
                var dialogHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                IMessageDialog messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();
              
                if (_collectInfoChecked)
                {
                    // Uploads are configured only once per connection: a fresh connection clears
                    // _alreadyEnabled, and the line below sets it after this branch.
                    if (Connected && !_alreadyEnabled)
                    {
                        messageDialog.ShowProgressWindow(dialogHost, () =>
                        {
                            // The identity token from the credentials dialog is exchanged for an
                            // upload token, which configures uploads inside a progress window.
                            TelemetryHelper.ConfigureCallHomeWithCisToken(TelemetryHelper.GetUploadTokenfromIdentityToken(_identitytoken));
                        });  
                    }
                    _alreadyEnabled = true;
                    Session.Controller.ClosePkgEvent(evServiceConfigure, StatusCodes.success, "enabled service:" + TelemetryServiceComponent.ServiceName);
                }
                else
                {
                    // With the box clear, periodic uploads are disabled on every validate, and the
                    // flag is cleared so a later enable reconfigures.
                    messageDialog.ShowProgressWindow(dialogHost, TelemetryHelper.DisablePeriodicUploads);
                    _alreadyEnabled = false;
                    Session.Controller.ClosePkgEvent(evServiceConfigure, 5, "disabled service:" + TelemetryServiceComponent.ServiceName, true);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged, the event is closed with the exception's hash code as its
                // status, and an error dialog is shown; the method still returns the base
                // validation result.
                Log.TraceErr("Could not setup Call Home, exception {0}", ex);
                Session.Controller.ClosePkgEvent(evServiceConfigure, ex.GetHashCode(), "exception service:" + TelemetryServiceComponent.ServiceName + "; "+ ex.Message);                
                var dialogHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                IMessageDialog messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                messageDialog.ShowError(dialogHost, ex);
            }
            return base.PageValidate(action);
        }

        internal delegate void OnConnectedDelegate();

        internal delegate void OnPageActivateDelegate();

        /// <summary>
        /// Raised from CredentailsExecute after a successful credentials dialog, once the page
        /// state has been updated.
        /// </summary>
        internal event OnConnectedDelegate OnConnected;

        /// <summary>
        /// Raised near the end of PageActivate, after the page flags are set and before the base
        /// activation.
        /// </summary>
        internal event OnPageActivateDelegate OnPageActivate;        
    }
}

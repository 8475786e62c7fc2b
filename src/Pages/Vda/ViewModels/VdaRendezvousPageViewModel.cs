/*
 * Backs the VDA Rendezvous wizard page. It holds a proxy address that is validated each time it is
 * set or the page is activated, with the result driving NextButtonEnabled, and a property-changed
 * handler copies the stored value into UserPrefs.RendezvousProxyConfig. It exposes the Rendezvous
 * V2 optional component, found in the data model by its title, and recomputes Enabled from
 * GetPageState when that option's selection changes. GetPageState shows the page only when the V2
 * preference is set and, depending on the install mode, the V2 component is or is not already
 * installed.
 */
using static Obrotro.MetaInstaller.CoreUtilities;
using static Obrotro.MetaInstaller.InstallationEnvironment;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Security.Permissions;
using System.Windows.Input;

namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    /// <summary>
    /// Handles the display of the VDA Rendezvous page.
    /// </summary>
    public class VdaRendezvousPageViewModel : ServerAddressesPageViewModel, IDisposable
    {
        /// <summary>
        /// Written only through the Proxy setter, after validation has run.
        /// </summary>
        private string _proxy;

        /// <summary>
        /// Initializes a new instance of the <see cref="VdaRendezvousPageViewModel"/> class.
        /// </summary>
        public VdaRendezvousPageViewModel(MainWindowViewModel mainWindowViewModel, VdaDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            // Title strings come from the localized PageStrings resources.
            this.PageTitle = Obrotro.MetaInstaller.UI.Resources.PageStrings.RendezvousPage_PageTitle;
            this.NavigationTitle = Obrotro.MetaInstaller.UI.Resources.PageStrings.RendezvousPage_NavigationTitle;

            // Going through the setter validates the saved proxy and sets NextButtonEnabled during
            // construction.
            this.Proxy = InstallationEnvironment.UserPrefs.RendezvousProxyConfig;

            // #1460401 show the V2 option
            RendezvousV2Option = dataModel.OptionalComponents.FirstOrDefault(x => x.Title.Equals(Properties.NonLocalizedResources.OptionalComponentVdaPage_RendezvousV2Description));

            //#1460820 update next button when a new option is selected
            RegisterOnPropertyChangedHandler(() => this.Proxy, this.SetProxy);

            // Selecting or clearing the V2 option re-runs GetPageState to update this page's
            // Enabled flag.
            RegisterOnPropertyChangedHandler(() => RendezvousV2Option.IsSelected, () => { this.Enabled = this.GetPageState(); });

            // The can-execute predicate always returns true, so the link is never disabled.
            LearnMoreCommand = new SimpleParameterCommand(this.LearnMoreExecute, o => true);
        }

        /// <summary>
        ///  #1460401 show the rendezvous v2 option, so it can be selected / installed seperately
        /// </summary>
        public OptionViewModel RendezvousV2Option { get; }


        public ICommand LearnMoreCommand { get; private set; }

        private void LearnMoreExecute(object obj)
        {
            // The URL comes from the page string resources.
            CoreUtilities.OpenUrl(Obrotro.MetaInstaller.UI.Resources.PageStrings.RendezvousPage_LearnMore_Url);
        }

        private void SetProxy()
        {
            // Saved to UserPrefs, which is where the constructor reads its initial proxy from.
            InstallationEnvironment.UserPrefs.RendezvousProxyConfig = this.Proxy;
        }

        /// <summary>
        /// Gets/sets the user entered proxy IP:port.
        /// </summary>
        public string Proxy
        {
            get
            {
                return this._proxy;
            }

            set
            {
                // An invalid value is still stored; only NextButtonEnabled reflects its validity.
                try
                {
                    if (ValidateProxy(value))
                    {
                        NextButtonEnabled = true;
                    }
                    else
                    {
                        NextButtonEnabled = false;
                    }
                }
                catch (Exception)
                {
                    this.NextButtonEnabled = false;
                    // Validation that throws leaves Next disabled and propagates, so _proxy keeps
                    // its previous value and no change notification is raised.
                    throw;
                }
                this.OnPropertyChanged(ref this._proxy, value, () => this.Proxy);
            }
        }

        /// <summary>
        ///     #1418510 for 7.x we only need the V2 option selected / installed
        ///     So to handle upgrades  dont show the page when the v1 component is already installed and not v2
        /// </summary>
        public override bool GetPageState()
        {
            // With the V2 preference off, the method falls through and the page is hidden in every
            // mode.
            if (InstallationEnvironment.UserPrefs.OptionalComponentRendezvousV2)
            {
                // Fresh and update installs show the page only when no version of the V2 component
                // is installed yet.
                if (InstallationEnvironment.InstallationMode == InstallMode.Fresh || InstallationEnvironment.InstallationMode == InstallMode.Update)
                {
                    var component = InstallationEnvironment.Manager.GetComponent(typeof(Obrotro.MetaInstaller.Vda.Components.RendezvousV2Component));
                    return !component.AVersionIsInstalled;
                }

                // Modify shows the page only when a V2 version is already installed; other modes,
                // such as uninstall, fall through to false.
                if (InstallationEnvironment.InstallationMode == InstallMode.Modify)
                {
                    var component = InstallationEnvironment.Manager.GetComponent(typeof(Obrotro.MetaInstaller.Vda.Components.RendezvousV2Component));
                    return component.AVersionIsInstalled;
                }
            }

            return false;
        }

        public override Result PageActivate(WizardOperation action)
        {
            // NextButtonEnabled is derived again from the current proxy each time the page becomes
            // active.
            if (ValidateProxy(this.Proxy))
            {
                this.NextButtonEnabled = true;
            }
            else
            {
                NextButtonEnabled = false;
            }

            return base.PageActivate(action);
        }

        public override Result PageValidate(WizardOperation action)
        {
            // The validation result is not used here; the base PageValidate decides the returned
            // result.
            ValidateProxy(this.Proxy);

            return base.PageValidate(action);
        }

        private static bool ValidateProxy(string address)
        {
            // Null or empty addresses are invalid without calling the validator.
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            try
            {
                // The same address is passed as both arguments to the validator.
                var result = Xaxd.Rendezvous.ProxyValidation.ValidateProxy(address, address);
                if (result == Xaxd.Rendezvous.ProxyValidation.ProxyValidationResult.Success)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                // Validator exceptions are logged and treated as an invalid address, so they do
                // not reach the Proxy setter's catch block.
                Log.TraceErr("Exception {0} from ProxyValidation.ValidateProxy for '{1}'.", e.Message, address);
                return false;
            }

            // Any result other than Success counts as invalid.
            return false;
        }
    }
}

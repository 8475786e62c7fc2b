using System.Collections.Generic;
using System.Linq;
using Obrotro.MetaInstaller.Prerequisites;
using Obrotro.MetaInstaller.SPA.ComponentGroups;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;
using Obrotro.MetaInstaller.UI.Resources;
using static Obrotro.MetaInstaller.InstallationEnvironment;

namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    /// <summary>
    ///     ViewModel class supporting the OptionalComponentPage, which allows the selection of optional product
    ///     components. Dynamically pulls the list of components from the Manager and stuffs them into the list of
    ///     options.
    /// </summary>
    public sealed class SPAOptionalComponentPageViewModel : OptionalComponentPageViewModel
    {
        /// <summary>
        /// Static because CreateListOfOptions runs as an argument to base(...), before the instance
        /// exists. Each new page replaces the shared value.
        /// </summary>
        private static OptionViewModel _sqlExpressComponent;

        /// <summary>
        ///     Initializes a new instance of the OptionalComponentPageViewModel class.
        /// </summary>
        /// <param name="dataModel">The data model for this wizard.</param>
        /// <param name="mainWindowViewModel">The WizardMainWindowViewModel instance that contains this page.</param>
        public SPAOptionalComponentPageViewModel(MainWindowViewModel mainWindowViewModel, SPADataModel dataModel)
            : base(mainWindowViewModel, dataModel, CreateListOfOptions(dataModel))
        {
            PageTitle = PageStrings.OptionalComponentPage_PageTitle_SPA;
            // Computed once from the options built above. GetPageState is consulted again by the
            // wizard as it sees fit.
            Enabled = GetPageState();
        }

        private static IEnumerable<OptionViewModel> CreateListOfOptions(SPADataModel dataModel)
        {
            List<OptionViewModel> options = new List<OptionViewModel>();

            // Add SQL Express as optional component in SPA
            _sqlExpressComponent = new OptionViewModel(() => dataModel.SelectSQLExpressComponent,
                PageStrings.OptionalComponentSPAPage_SQLExpressDescription,
                PageStrings.OptionalComponentSPAPage_SQLExpressTitle,
                dataModel,
                UserPrefs.InstallSqlServer)
            {
                MoreInfoViewModel = new MoreInfoViewModel(PageStrings.SQLExpressInfo_Text, "", "")
            };
            // The option object is built even when it is not listed, so _sqlExpressComponent is
            // set either way.
            IInstallableComponent sqlExpressComponent =
                   InstallationEnvironment.Manager.GetComponent(typeof(SqlExpressComponent));
            // With SQL Express already installed, the option is not offered and InstallSqlServer
            // is forced true. When it cannot be installed here, it is neither offered nor
            // preselected.
            if (sqlExpressComponent.AVersionIsInstalled)
            {
                UserPrefs.InstallSqlServer = true;
            }
            else if (sqlExpressComponent.CanInstallOnThisMachine())
            {
                options.Add(_sqlExpressComponent);
            }

            return options;
        }

        /// <summary>
        ///     Calculates the value of the Enabled property.
        /// </summary>
        /// <returns>True if the page is enabled, false otherwise.</returns>
        public override bool GetPageState()
        {
            bool pageState = base.GetPageState();
            // Hidden on upgrade and remove. Otherwise shown only if some option is enabled or
            // selected, so an empty list hides the page.
            if (InstallationEnvironment.InstallationMode == InstallMode.Upgrade ||
                InstallationEnvironment.InstallationMode == InstallMode.Remove)
            {
                pageState = false;
            }

            if (ListOfOptions != null)
            {
                bool anyEnabled = ListOfOptions.Any(option => option.Enabled);
                bool anySelected = ListOfOptions.Any(option => option.IsSelected);

                pageState = pageState && (anyEnabled || anySelected);
            }

            return pageState;
        }

        /// <summary>
        ///     Action to perform when this page is being made visible to the end-user.
        /// </summary>
        /// <param name="action">The navigation action that caused this method to be called.</param>
        public override Result PageActivate(WizardOperation action)
        {
            PageTitle = PageStrings.OptionalComponentPage_PageTitle_SPA;
            if (!InstallationEnvironment.Upgrading)
            {
                // A fresh arrival resets the choices and preselects SQL Express. Coming back with
                // Back keeps what the user chose.
                if (action != WizardOperation.Back)
                {
                    ClearAllOptionalComponents();
                    // Assign available components to components to install
                    foreach (IInstallableComponentGroup group in InstallationEnvironment.AvailableInstallationGroups)
                    {
                        if (group is SPABrokerComponentGroup)
                        {
                            // Do not select SQL express and skip adding it to list of components to install, if SQL express is already installed:
                            if (_sqlExpressComponent == null || !_sqlExpressComponent.Enabled)
                            {
                                // With no option, or a disabled one, nothing is preselected and
                                // InstallSqlServer stays false from the reset.
                                break;
                            }

                            // One assignment selects the option and sets the preference.
                            UserPrefs.InstallSqlServer = _sqlExpressComponent.IsSelected = true;
                            break;
                        }
                    }
                }
            }

            base.PageActivate(action);

            // Always reports Success, whatever the base returns.
            return Result.Success;
        }

        private void ClearAllOptionalComponents()
        {
            // Reset all components selection
            foreach (OptionViewModel option in this.ListOfOptions)
            {
                option.IsSelected = false;
            }

            // Default state will gets overridden
            UserPrefs.InstallSqlServer = false;
        }

        /// <summary>
        ///     Validates the information on this page.
        /// </summary>
        /// <param name="action">The navigation action that caused this method to be called.</param>
        public override Result PageValidate(WizardOperation action)
        {
            foreach (IInstallableComponentGroup group in InstallationEnvironment.AvailableInstallationGroups)
            {
                if (group is SPABrokerComponentGroup)
                {
                    // Removing first means repeated validation never adds SQL Express twice. It is
                    // added back only while the preference is set. Only the first SPA broker group
                    // is touched.
                    group.Components.Remove(InstallationEnvironment.Manager.GetComponent(typeof(SqlExpressComponent)));
                    if (UserPrefs.InstallSqlServer)
                    {
                        group.Components.Add(InstallationEnvironment.Manager
                            .GetComponent(typeof(SqlExpressComponent)));
                    }

                    break;
                }
            }

            // Set More Info visibility to false for all the options
            if (_sqlExpressComponent != null && (_sqlExpressComponent.MoreInfoViewModel != null))
            {
                // Any open details panel is closed when the page is left.
                _sqlExpressComponent.MoreInfoViewModel.IsVisible = false;
            }

            // Refreshed after the component list changes, so prerequisites follow the SQL Express
            // choice.
            this.BaseDataModel.UpdatePrerequisiteList();
            return base.PageValidate(action);
        }
    }
}

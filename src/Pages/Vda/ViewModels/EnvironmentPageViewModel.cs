using System;
using System.Linq.Expressions;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.Vda.Components;
using Obrotro.MetaInstaller.WizardFramework;
using static Obrotro.MetaInstaller.InstallationEnvironment;

namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    /// <summary>
    ///     ViewModel class supporting the EnvironmentPageView, which presents the selection of whether or not the target
    ///     machine is an MCS image.
    /// </summary>
    public sealed class EnvironmentPageViewModel : VdaPageViewModel
    {
        /// <summary>
        ///     Initializes a new instance of the EnvironmentPageViewModel class.
        /// </summary>
        /// <param name="mainWindowViewModel">The WizardMainWindowViewModel instance that contains this page.</param>
        /// <param name="dataModel">Data state to use for dependencies for this page.</param>
        public EnvironmentPageViewModel(MainWindowViewModel mainWindowViewModel, VdaDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            // Determine initial value
            if (UserPrefs.InstallationResuming)
            {
                // When resuming an installation, the environment chosen in the earlier run is
                // restored rather than detected again.
                this.Environment = InstallationEnvironment.UserPrefs.VdaEnvironmentMode;
            }
            else if (InstallationEnvironment.InstallationMode != InstallMode.Remove)
            {
                // Fresh default: a virtual machine is assumed to be an MCS master image, and a
                // physical machine an end-user machine. In Remove mode the data model value is
                // left as it is.
                if (InstallationEnvironment.UserPrefs.IsVirtualMachine)
                {
                    this.Environment = VdaEnvironment.MasterMcs;
                }
                else
                {
                    this.Environment = VdaEnvironment.EndUser;
                }
            }

            PageTitle = PageStrings.EnvironmentPage_PageTitle;
            NavigationTitle = PageStrings.EnvironmentPage_NavigationTitle;
        }

        /// <summary>
        ///     Gets or sets the selected environment, stored in the data model.
        /// </summary>
        public VdaEnvironment Environment
        {
            get
            {
                return VdaDataModel.Environment;
            }

            set
            {
                // The value lives in VdaDataModel, so other pages see the selection. A change
                // notification is raised for Environment.
                this.OnPropertyChanged(() => VdaDataModel.Environment, value, () => this.Environment);
            }
        }

        /// <summary>
        ///     Validates the information on this page.
        /// </summary>
        /// <param name="action">The navigation action that caused this method to be called.</param>
        public override Result PageValidate(WizardOperation action)
        {
            if (action == WizardOperation.Next)
            {
                foreach (IInstallableComponentGroup group in InstallationEnvironment.AvailableInstallationGroups)
                {
                    // On Next only, every available group runs its pre-operation initialization
                    // before the base validation runs. Back does not trigger it.
                    group.PerformPreOperationInitialization(true);
                    
                }
            }

            return base.PageValidate(action);
        }

        /// <summary>
        ///     Gets a flag indicating whether the current machine is detected to be a virtual machine.
        /// </summary>
        public static bool IsVirtualMachine => InstallationEnvironment.UserPrefs.IsVirtualMachine;
        public static bool ServerVdaInstallation => IcaManagementWS.ServerVdaInstallation;

        /// <summary>
        ///     Calculates the value of the Enabled property.
        /// </summary>
        /// <returns>True if the page is enabled, false otherwise.</returns>
        public override bool GetPageState()
        {
            // The choice is offered only for new installs.
            if (InstallationEnvironment.InstallationMode != InstallMode.New)
            {
                return false;
            }

            // Upgrades from Jasper or later versions skip the page.
            if (InstallationEnvironment.Upgrading &&
                InstallationEnvironment.BaseProductVersion >=
                    ProductVersion.Jasper)
            {
                return false;
            }

            // The component checked depends on the kind of VDA: IcaManagementTS for a server VDA,
            // IcaManagementWS otherwise.
            IInstallableComponent icaManagementComponent =
                ServerVdaInstallation
                    ? InstallationEnvironment.Manager.GetComponent<IcaManagementTS>()
                    : InstallationEnvironment.Manager.GetComponent<IcaManagementWS>();

            // The page is hidden when that component is already present or cannot be installed
            // here.
            return !icaManagementComponent.AlreadyInstalled && icaManagementComponent.CanInstallOnThisMachine();
        }
    }
}

/*
 * Adds a confirmation step to the SPA summary page. When the user presses Finish during an upgrade
 * or an uninstall, an OK/Cancel message warns that the operation cannot be cancelled, and choosing
 * Cancel cancels the wizard. Every other case returns Result.Ok without calling the base
 * PageValidate.
 */
namespace Obrotro.MetaInstaller.UI.Pages.SPA.ViewModels
{
    using Obrotro.Console.CommonControls.DialogHost;
    using Obrotro.Console.CommonControls.Services;
    using static Obrotro.MetaInstaller.InstallationEnvironment;
    using Obrotro.MetaInstaller.UI.Common.Controls;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.WizardFramework;

    using Microsoft.Practices.Unity;

    /// <summary>
    /// SPA summary view model
    /// </summary>
    public sealed class SPASummaryPageViewModel : SummaryPageViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SPASummaryPageViewModel"/> class.
        /// </summary>
        /// <param name="mainWindowViewModel">The main window view model. </param>
        /// <param name="model">The vda data model. </param>
        public SPASummaryPageViewModel(MainWindowViewModel mainWindowViewModel, SPADataModel model)
            : base(mainWindowViewModel, model)
        {

        }

        public override Result PageValidate(WizardOperation action)
        {
            // Only Finish triggers the check; Next and Previous go straight to Result.Ok.
            if (action == WizardOperation.Finish)
            {
                if (InstallationEnvironment.Upgrading
                    || InstallationEnvironment.InstallationMode == InstallMode.Uninstall)
                {
                    // Both dialog services are resolved from the environment's container on each
                    // Finish that needs confirmation.
                    IDialogHost dialogHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    IMessageDialog messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                    // When both conditions hold, the upgrade message takes precedence over the
                    // uninstall one.
                    var message = InstallationEnvironment.Upgrading ? PageStrings.SummaryPage_Upgrade_CannotBeCancelled : PageStrings.SummaryPage_Uninstall_CannotBeCancelled;
                    if (messageDialog.ShowOkCancelMessage(dialogHost, new SimpleMessage(new SimpleMessageViewModel(message))) == MessageDialogButton.Cancel)
                    {
                        // The wizard is cancelled before Cancel is returned to the caller.
                        WizardCanceled();
                        return Result.Cancel;
                    }
                }
            }

            // Reached on OK, on non-Finish actions and on fresh or modify installs.
            return Result.Ok;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;

namespace Obrotro.MetaInstaller.UI.Pages.Server.ViewModels
{
    /// <summary>
    /// The Delivery Controller's progress page. A fresh installation may be cancelled while it runs: the
    /// main window then swaps in its cancel-and-roll-back command, which marks the data model as canceled;
    /// once the installation manager has stopped, the component groups of this run are removed again.
    /// </summary>
    public class ServerProgressPageViewModel : ProgressPageViewModel
    {
        public ServerProgressPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel model, ReadOnlyCollection<WizardPage> pages, DoInstall doInstall)
            : base(mainWindowViewModel, model, pages, doInstall)
        {
            // Re-evaluated at the start of each install action. If an action starts during a
            // rollback, the mode is Remove, so CanRollBack is false and the cancel button stays
            // disabled.
            InstallActionStarted += (sender, args) => { CancelButtonEnabled = CanRollBack; };
        }

        /// <summary>
        /// Only a fresh installation can be rolled back; an upgrade cannot be undone.
        /// </summary>
        private static bool CanRollBack
        {
            get { return !InstallationEnvironment.Upgrading && InstallationEnvironment.InstallationMode == InstallMode.Install; }
        }

        /// <summary>
        /// Rolls back a canceled fresh installation: removes the component groups of this run, last installed first.
        /// </summary>
        /// <param name="componentGroups">The component groups this run was installing.</param>
        public override void CancelAction(ICollection<IInstallableComponentGroup> componentGroups)
        {
            // The run ends as canceled by the user, also when the cancel came after its last component.
            var context = InstallationEnvironment.Manager.InstallContext;
            // An error recorded earlier stays the outcome of the run; the cancel is recorded only
            // when nothing else failed.
            if (context.UI.Error == null)
            {
                context.RecordInstallAsAborted(new OperationCanceledException("The installation was canceled by the user."));
            }

            // With no groups, or for an upgrade or a non-install mode, the cancel is recorded but
            // nothing is removed.
            if (componentGroups == null || componentGroups.Count == 0 || !CanRollBack)
            {
                return;
            }

            var groupsToRemove = componentGroups.Reverse().ToList();
            Log.TraceMsg("Installation canceled by the user, rolling back {0} component group(s).", groupsToRemove.Count);

            // The installation manager stops while the installation is canceled, so lift the cancel for the removal.
            InstallationEnvironment.InstallationMode = InstallMode.Remove;
            Canceled = false;
            try
            {
                var rollbackResult = DoInstall(groupsToRemove);
                Log.TraceMsg("Rollback returned {0}", rollbackResult);
            }
            catch (Exception ex)
            {
                // A failed removal is only logged, and the finally block still restores the
                // canceled state and the Install mode.
                Log.TraceErr("Exception thrown during rollback: {0}", ex.ToString());
            }
            finally
            {
                Canceled = true;
                InstallationEnvironment.InstallationMode = InstallMode.Install;
            }
        }
    }
}

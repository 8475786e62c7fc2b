/*
 * Carries out one installation, repair, reconfiguration or removal over an ordered list of
 * component groups. The constructor maps the install mode to one of four operations and reverses
 * the group order for removal. Execute builds a plan in which each component appears once,
 * installs the missing requested prerequisites first, then runs each group's components through
 * Process, and finally adds or drops the product's own registration. Process works on one
 * component and reports it to the optional UI. It turns cancellation, fatal and nonfatal failures
 * and a pending immediate restart into the run's result. The shared InstallationContext collects
 * the errors and the reboot level that decide the outcome.
 */
namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Obrotro.MetaInstaller.Exceptions;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

    /// <summary>
    /// One call of <see cref="InstallationManager.DoAction"/>: works through the prerequisites and then the
    /// selected groups' components, reporting each step to the UI.
    /// </summary>
    internal sealed class InstallationRun
    {
        private readonly InstallationManager _manager;
        private readonly InstallationContext _context;
        private readonly IInstallationUI _ui;
        private readonly Operation _operation;
        private readonly IList<IInstallableComponentGroup> _groups;
        /// <summary>
        /// Components that finished without an exception; only its count is used, in the log line
        /// of Cancel.
        /// </summary>
        private readonly HashSet<IInstallableComponent> _done = new HashSet<IInstallableComponent>();

        public InstallationRun(InstallationManager manager, InstallationContext context, IInstallationUI ui, InstallMode mode, IList<IInstallableComponentGroup> groups)
        {
            this._manager = manager;
            this._context = context;
            this._ui = ui;
            this._operation = OperationOf(mode);
            // Removal takes the groups in reverse installation order, so groups installed later
            // are removed first.
            this._groups = this._operation == Operation.Remove ? groups.Reverse().ToList() : groups;
            Log.TraceMsg(
                "{0} ({1}) of {2}: {3}",
                this._operation,
                mode,
                manager.ProductName,
                string.Join(", ", this._groups.Select(group => group.Name)));
        }

        /// <summary>
        /// Install also covers upgrades and any mode that is not a removal, Reconfigure or Repair
        /// (see OperationOf).
        /// </summary>
        private enum Operation
        {
            Install,
            Reconfigure,
            Repair,
            Remove
        }

        /// <summary>
        /// The group action shown in the UI: repair and reconfigure runs are reported as Install.
        /// </summary>
        private GroupAction Action
        {
            get { return this._operation == Operation.Remove ? GroupAction.Remove : GroupAction.Install; }
        }

        public InstallResult Execute()
        {
            // Prerequisites are gathered only when installing or reconfiguring; GetPrerequisites
            // already keeps only requested ones that are not installed.
            var prerequisites = this._operation == Operation.Install || this._operation == Operation.Reconfigure
                ? this._manager.GetPrerequisites(this._groups).Cast<InstallableComponent>().ToList()
                : new List<InstallableComponent>();

            var plan = new List<KeyValuePair<IInstallableComponentGroup, List<InstallableComponent>>>();
            // Seeding with the prerequisites and filtering with planned.Add means a component
            // shared by several groups, or also a prerequisite, is processed once, in the first
            // group that lists it; e.g. with groups A and B both listing C, C goes only into A's
            // step and B's list lacks it.
            var planned = new HashSet<InstallableComponent>(prerequisites);
            foreach (var group in this._groups)
            {
                var components = this.ComponentsToProcess(group).Where(planned.Add).ToList();
                plan.Add(new KeyValuePair<IInstallableComponentGroup, List<InstallableComponent>>(group, components));
            }

            if (this._ui != null)
            {
                // The estimate covers the prerequisites and every planned component once.
                this._ui.EstimatedTotalTime = planned.Sum(component => component.EstimatedInstallSeconds);
            }

            InstallResult? stop;
            if (this._ui != null)
            {
                // Prerequisites are shown with no current group.
                this._ui.CurrentComponentGroup = null;
                this._ui.CurrentComponentGroupAction = GroupAction.Install;
            }

            foreach (var prerequisite in prerequisites)
            {
                // Prerequisites are always installed, even in a reconfigure run.
                if ((stop = this.Process(prerequisite, Operation.Install)).HasValue)
                {
                    return stop.Value;
                }
            }

            foreach (var step in plan)
            {
                if (this._ui != null)
                {
                    this._ui.CurrentComponentGroup = step.Key;
                    this._ui.CurrentComponentGroupAction = this.Action;
                }

                foreach (var component in step.Value)
                {
                    // A non-null result ends the whole run at once, skipping the group-finished
                    // call, the registration update and AllActionsFinished.
                    if ((stop = this.Process(component, this._operation)).HasValue)
                    {
                        return stop.Value;
                    }
                }

                if (this._ui != null)
                {
                    this._ui.AllGroupActionsFinished();
                }
            }

            // Reached only when no component stopped the run.
            this.UpdateProductRegistration();

            if (this._ui != null)
            {
                this._ui.AllActionsFinished();
            }

            return this.Result();
        }

        private static Operation OperationOf(InstallMode mode)
        {
            // Removal modes are checked first, so any of them maps to Remove.
            if (InstallationManager.IsRemoval(mode))
            {
                return Operation.Remove;
            }

            switch (mode)
            {
                case InstallMode.Reconfigure:
                    return Operation.Reconfigure;
                case InstallMode.Repair:
                    return Operation.Repair;
                default:
                    return Operation.Install;
            }
        }

        private IEnumerable<InstallableComponent> ComponentsToProcess(IInstallableComponentGroup group)
        {
            // Prerequisites are left out here for every operation; Execute handles them in its own
            // list.
            var components = group.Components.OfType<InstallableComponent>().Where(component => !component.IsPrerequisite);
            switch (this._operation)
            {
                case Operation.Remove:
                    // Removal goes through the group's components backwards and leaves out those
                    // not installed or still needed by a group that stays.
                    return components.Reverse().Where(component => component.AVersionIsInstalled && !this.IsKeptByAnotherGroup(component, group));
                case Operation.Repair:
                    return components.Where(component => component.AVersionIsInstalled);
                case Operation.Reconfigure:
                    // Reconfigure takes requested components whether installed or not; Process
                    // installs those that have no version yet.
                    return components.Where(component => component.IsRequested);
                default:
                    return components.Where(component => component.IsRequested && !component.AlreadyInstalled);
            }
        }

        /// <summary>
        /// Determines whether a group that is not being removed also uses <paramref name="component"/> and keeps
        /// another of its own components installed.
        /// </summary>
        private bool IsKeptByAnotherGroup(InstallableComponent component, IInstallableComponentGroup removed)
        {
            // Components of every group in this run; since they all go, none of them counts as
            // keeping a shared component.
            var leaving = new HashSet<IInstallableComponent>(this._groups.SelectMany(group => group.Components));
            foreach (var group in this._manager.ComponentGroups)
            {
                // Only groups outside this run that list the component can keep it.
                if (group == removed || this._groups.Contains(group) || !group.Components.Contains(component))
                {
                    continue;
                }

                var own = group as InstallableComponentGroup;
                // A group of the known type keeps the component when another of its core
                // components stays installed; e.g. if C is shared with group B, which is outside
                // the run and has core component D installed, C stays. Other groups keep it
                // whenever their state is anything but NotInstalled.
                var kept = own != null
                    ? own.CoreComponents.Any(other => other != component && !leaving.Contains(other) && other.AVersionIsInstalled)
                    : group.InstallationStatus() != InstallState.NotInstalled;
                if (kept)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Works on one component and reports it.
        /// </summary>
        /// <returns>The run's result when the run must stop, otherwise null.</returns>
        private InstallResult? Process(InstallableComponent component, Operation operation)
        {
            // Cancellation is checked before each component, so a component already under way is
            // finished first.
            if (this._ui != null && this._ui.Canceled)
            {
                return this.Cancel(new OperationCanceledException("The installation was cancelled before " + component.Name + "."));
            }

            if (this._ui != null)
            {
                this._ui.CurrentComponent = component;
                this._ui.CurrentStateDescription = component.Name;
                this._ui.ActionStarted();
            }

            try
            {
                switch (operation)
                {
                    case Operation.Remove:
                        component.Remove(this._context);
                        break;
                    case Operation.Repair:
                        component.Repair(this._context);
                        break;
                    case Operation.Reconfigure:
                        if (component.AVersionIsInstalled)
                        {
                            component.Reconfigure(this._context);
                        }
                        else
                        {
                            component.Install(this._context);
                        }

                        break;
                    default:
                        component.Install(this._context);
                        break;
                }
            }
            catch (OperationCanceledException ex)
            {
                if (this._ui != null)
                {
                    this._ui.Canceled = true;
                }

                return this.Cancel(ex);
            }
            catch (ComponentInstallException ex)
            {
                // A fatal failure stops the run with Failure, and the error is recorded as an
                // abort in the context.
                if (component.FailureIsFatal)
                {
                    this._context.RecordInstallAsAborted(ex);
                    if (this._ui != null)
                    {
                        this._ui.Error = ex;
                        this._ui.ActionFailed();
                    }

                    return InstallResult.Failure;
                }

                // An optional component: the run goes on and ends as partly successful.
                this._context.RecordNonfatalError(ex);
                if (this._ui != null)
                {
                    this._ui.ActionFinished();
                }

                // Null lets the run continue; the component is not added to _done and its seconds
                // are not reported as done.
                return null;
            }
            catch (Exception ex)
            {
                this._context.RecordInstallAsAborted(ex);
                if (this._ui != null)
                {
                    this._ui.Error = ex;
                    this._ui.ActionFailed();
                }

                // Any other exception is recorded and reported, then rethrown out of Execute, so
                // DoAction returns no result.
                throw;
            }

            this._done.Add(component);
            if (this._ui != null)
            {
                this._ui.ActionFinished();
                this._ui.RecordComponentStepsDone(component.EstimatedInstallSeconds);
            }

            // Relies on the enum's order: any reboot level at or above ImmediateReboot stops the
            // run after this component with Reboot.
            if (this._context.RebootLevel >= RebootBehavior.ImmediateReboot)
            {
                Log.TraceMsg("A restart is under way after {0}; the installation stops here.", component.Name);
                return InstallResult.Reboot;
            }

            return null;
        }

        private InstallResult Cancel(OperationCanceledException ex)
        {
            Log.TraceMsg("Installation cancelled after {0} component(s).", this._done.Count);
            this._context.RecordInstallAsAborted(ex);
            return InstallResult.Cancelled;
        }

        /// <summary>
        /// Registers the product in Programs and Features after installing, and removes that entry once none of
        /// its groups is installed any more.
        /// </summary>
        private void UpdateProductRegistration()
        {
            // The manager's own registration component, which its constructor adds before any
            // other.
            var registration = this._manager.GetComponent<MetaInstallerComponent>();
            // Checks every group of the product, not only those of this run, passing true to
            // InstallationStatus.
            var anyInstalled = this._manager.ComponentGroups.Any(group => group.InstallationStatus(true) != InstallState.NotInstalled);
            if (this._operation == Operation.Remove)
            {
                // The entry goes only after the last group is gone; removing one of several
                // installed groups leaves it.
                if (!anyInstalled && registration.AVersionIsInstalled)
                {
                    registration.Remove(this._context);
                }
            }
            else if (anyInstalled && !registration.AlreadyInstalled)
            {
                // Installing, repairing or reconfiguring adds the entry when any group is
                // installed and the entry is missing.
                registration.Install(this._context);
            }
        }

        private InstallResult Result()
        {
            // Maps the reboot level left by the run to the result; any level other than these two
            // gives Success.
            switch (this._context.RebootLevel)
            {
                case RebootBehavior.ImmediateReboot:
                    return InstallResult.Reboot;
                case RebootBehavior.RequireReboot:
                    return InstallResult.RebootRequired;
                default:
                    return InstallResult.Success;
            }
        }
    }
}

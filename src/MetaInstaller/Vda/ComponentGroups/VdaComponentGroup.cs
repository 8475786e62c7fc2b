namespace Obrotro.MetaInstaller.Vda.ComponentGroups
{
    using Obrotro.MetaInstaller.Components;
    using Obrotro.MetaInstaller.Vda.Components;

    /// <summary>
    /// The VDA (<see cref="XdsComponentGroup"/>, <see cref="RdsComponentGroup"/>): the ICA stack and the Broker Agent,
    /// with the Machine Identity Service on a Machine Creation Services master image.
    /// </summary>
    public abstract class VdaComponentGroup : InstallableComponentGroup
    {
        protected VdaComponentGroup(InstallationManager manager, string name, IcaManagement icaStack, int totalPhysicalMemoryRequired)
            : base(
                manager,
                name,
                "VDA",
                new InstallableComponent[] { icaStack, manager.GetComponent<BrokerAgentComponent>() },
                new InstallableComponent[] { manager.GetComponent<MpsComponent>(), manager.GetComponent<TelemetryServiceComponent>() },
                new[] { "80", "1494", "2598", "8008" },
                totalPhysicalMemoryRequired)
        {
        }

        /// <summary>
        /// Determines whether the VDA is installed: its controllers and ports can be changed by running the wizard again.
        /// </summary>
        public override bool IsReconfigurable()
        {
            return this.InstallationStatus() == InstallState.Installed;
        }

        /// <summary>
        /// Keeps the Machine Identity Service only on a Machine Creation Services master image: adds it to the
        /// group's components for such an image, and takes it out otherwise.
        /// </summary>
        public override void PerformPreOperationInitialization(bool applyEnvironment)
        {
            var prefs = InstallationEnvironment.UserPrefs;
            if (!applyEnvironment || prefs == null)
            {
                return;
            }

            var machineIdentity = this.Manager.GetComponent<MpsComponent>();
            var mcs = prefs.VdaEnvironmentMode == VdaEnvironment.MasterMcs;
            if (mcs && !this.Components.Contains(machineIdentity))
            {
                this.Components.Add(machineIdentity);
            }
            else if (!mcs)
            {
                this.Components.Remove(machineIdentity);
            }
        }
    }
}

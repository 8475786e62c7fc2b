namespace Obrotro.MetaInstaller.Vda.ComponentGroups
{
    using Obrotro.MetaInstaller.Components;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.Vda.Components;

    /// <summary>
    /// The VDA for multi-session Windows (servers): the ICA stack and the Broker Agent, with the Machine Identity
    /// Service on a Machine Creation Services master image.
    /// </summary>
    public class RdsComponentGroup : InstallableComponentGroup
    {
        public RdsComponentGroup(InstallationManager manager)
            : base(
                manager,
                PageStrings.InstallationOptions_Button_VDARDS_Title,
                "VDA",
                new InstallableComponent[] { manager.GetComponent<IcaManagementTS>(), manager.GetComponent<BrokerAgentComponent>() },
                new InstallableComponent[] { manager.GetComponent<MpsComponent>(), manager.GetComponent<TelemetryServiceComponent>() },
                new[] { "80", "1494", "2598", "8008" },
                4096)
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
        /// Keeps the Machine Identity Service only on a Machine Creation Services master image.
        /// </summary>
        public override void PerformPreOperationInitialization(bool applyEnvironment)
        {
            if (applyEnvironment)
            {
                VdaEnvironmentRules.ApplyTo(this.Components, this.Manager);
            }
        }
    }
}

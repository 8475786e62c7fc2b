namespace Obrotro.MetaInstaller.RemotePC.ComponentGroups
{
    using Obrotro.MetaInstaller.Components;
    using Obrotro.MetaInstaller.Vda.Components;

    /// <summary>
    /// The VDA for Remote PC Access (a physical single-session desktop): the ICA stack and the Broker Agent.
    /// </summary>
    public class RemotePCComponentGroup : InstallableComponentGroup
    {
        public RemotePCComponentGroup(InstallationManager manager)
            : base(
                manager,
                "Remote PC Access",
                "VDA",
                new InstallableComponent[] { manager.GetComponent<IcaManagementWS>(), manager.GetComponent<BrokerAgentComponent>() },
                new InstallableComponent[] { manager.GetComponent<TelemetryServiceComponent>() },
                new[] { "80", "1494", "2598", "8008" },
                2048)
        {
        }

        /// <summary>
        /// Determines whether the VDA is installed: its controllers and ports can be changed by running the wizard again.
        /// </summary>
        public override bool IsReconfigurable()
        {
            return this.InstallationStatus() == InstallState.Installed;
        }
    }
}

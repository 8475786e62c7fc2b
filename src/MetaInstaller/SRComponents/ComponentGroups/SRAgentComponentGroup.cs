namespace Obrotro.MetaInstaller.SRComponents.ComponentGroups
{
    using System.Linq;

    /// <summary>
    /// The Session Recording agent, pointed at the Session Recording server the user gave.
    /// </summary>
    public class SRAgentComponentGroup : InstallableComponentGroup
    {
        public SRAgentComponentGroup(InstallationManager manager)
            : base(
                manager,
                "Session Recording Agent",
                "SRAGENT",
                new[]
                {
                    new InstallableComponent(
                        manager,
                        "Obrotro Session Recording Agent",
                        @"x64\Session Recording\SsRecAgent64.msi",
                        "{86B420D2-153C-4772-A6AF-244BCA595F0D}",
                        "{0B70063D-7041-4108-9841-510EEC08A14A}",
                        addProperties: (prefs, properties) =>
                        {
                            properties["SESSIONRECORDINGSERVER"] = prefs.SRServerNameForAgent;
                            properties["PROTOCOL"] = prefs.SRProtocolForAgent;
                            properties["PORT"] = prefs.SRPortForAgent;
                            properties["AZURE_AD"] = prefs.EnableSRAzureADSupportForAgent ? "1" : "0";
                        })
                },
                Enumerable.Empty<InstallableComponent>(),
                Enumerable.Empty<string>(),
                1024)
        {
        }

        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2008R2OrLater || OsRules.IsWorkstationWin10OrLater;
        }

        /// <summary>
        /// Determines whether the agent is installed: the server it records to can be changed by running the wizard again.
        /// </summary>
        public override bool IsReconfigurable()
        {
            return this.InstallationStatus() == InstallState.Installed;
        }
    }
}

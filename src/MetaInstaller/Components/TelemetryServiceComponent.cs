namespace Obrotro.MetaInstaller.Components
{
    /// <summary>
    /// The telemetry service, which uploads diagnostics when the user opts in (installed with the Controller and the VDA).
    /// </summary>
    public class TelemetryServiceComponent : OptionalComponent
    {
        public TelemetryServiceComponent(InstallationManager manager)
            : base(manager, "Obrotro Telemetry Service", @"x64\Telemetry\TelemetryService_x64.msi", "{8D93BA6D-E8A4-42A5-8844-CA5B5DE56120}", "{BC60AE99-85DD-4977-98B1-45A5A59701C6}")
        {
        }

        /// <summary>
        /// Gets the name of the Windows service it installs.
        /// </summary>
        public static string ServiceName
        {
            get { return "ObrotroTelemetryService"; }
        }
    }
}

namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// Which usage data the License Server sends, as chosen on the License Server telemetry page.
    /// </summary>
    public enum LicenseServerTelemetryData
    {
        None,
        CallHome,
        CEIP
    }
}

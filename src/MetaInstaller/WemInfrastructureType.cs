namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// Where the Workspace Environment Management agent gets its configuration; the numbers are those of the
    /// agent's worker-mode registry value.
    /// </summary>
    public enum WemInfrastructureType
    {
        Unknown = -1,
        OnPremises = 0,
        Cloud = 1
    }
}

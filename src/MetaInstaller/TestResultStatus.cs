namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// Outcome of one environment test of the site.
    /// </summary>
    public enum TestResultStatus
    {
        Unknown,
        Passed,
        Warning,
        Failed,
        Error,
        NotRun
    }
}

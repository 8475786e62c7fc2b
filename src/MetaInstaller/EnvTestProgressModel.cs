namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// Progress of a run of the site's environment tests, counted in test definitions.
    /// </summary>
    public class EnvTestProgressModel
    {
        public int TestsAvailable { get; internal set; }

        public int TestsCompleted { get; internal set; }

        public int TestsFailed { get; internal set; }

        public int TestsNotRun { get; internal set; }

        public int TestsSucceeded { get; internal set; }

        public int TestsWithWarnings { get; internal set; }
    }
}

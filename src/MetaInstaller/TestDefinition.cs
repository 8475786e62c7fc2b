namespace Obrotro.MetaInstaller
{
    using System.Globalization;

    /// <summary>
    /// One environment test suite to run against one target of the site, as discovered on the Delivery Controller.
    /// </summary>
    public class TestDefinition
    {
        public TestDefinition(string testSuiteId, string targetIdType, string targetId)
        {
            this.TestSuiteId = testSuiteId ?? string.Empty;
            this.TargetIdType = targetIdType ?? string.Empty;
            this.TargetId = targetId ?? string.Empty;
        }

        public string TestSuiteId { get; private set; }

        public string TargetIdType { get; private set; }

        public string TargetId { get; private set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(this.TargetId)
                ? this.TestSuiteId
                : string.Format(CultureInfo.InvariantCulture, "{0} ({1} {2})", this.TestSuiteId, this.TargetIdType, this.TargetId);
        }
    }
}

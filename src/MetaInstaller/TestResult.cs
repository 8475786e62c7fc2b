/*
 * Holds one environment test's outcome, fixed when it is constructed.
 */
namespace Obrotro.MetaInstaller
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The result of one environment test.
    /// </summary>
    public class TestResult
    {
        public TestResult(string testId, TestResultStatus resultStatus, IEnumerable<TestComponent> testComponents)
        {
            this.TestId = testId ?? string.Empty;
            this.ResultStatus = resultStatus;
            // A null argument becomes an empty list. ToList copies the caller's sequence, so it is
            // enumerated once here, and later changes to it do not reach this result.
            this.TestComponents = (testComponents ?? Enumerable.Empty<TestComponent>()).ToList();
        }

        public string TestId { get; private set; }

        public TestResultStatus ResultStatus { get; private set; }

        public IEnumerable<TestComponent> TestComponents { get; private set; }
    }
}

namespace Obrotro.MetaInstaller
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One part of the site that an environment test checked, with what it found.
    /// </summary>
    public class TestComponent
    {
        public TestComponent(IEnumerable<TestComponentResult> testComponentResults)
        {
            this.TestComponentResults = (testComponentResults ?? Enumerable.Empty<TestComponentResult>()).ToList();
        }

        public IEnumerable<TestComponentResult> TestComponentResults { get; private set; }
    }
}

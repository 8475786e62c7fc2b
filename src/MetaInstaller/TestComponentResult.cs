namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// What an environment test found on one part of the site.
    /// </summary>
    public class TestComponentResult
    {
        public TestComponentResult(string explanation)
        {
            this.Explanation = explanation ?? string.Empty;
        }

        public string Explanation { get; private set; }
    }
}

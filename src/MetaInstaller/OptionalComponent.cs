namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// A component the product can do without: its failure is recorded as a non-fatal error and does not stop the run.
    /// </summary>
    public abstract class OptionalComponent : InstallableComponent
    {
        protected OptionalComponent(InstallationManager manager, string name, string packagePath, string productCode, string upgradeCode)
            : base(manager, name, packagePath, productCode, upgradeCode)
        {
        }

        public override bool FailureIsFatal
        {
            get { return false; }
        }
    }
}

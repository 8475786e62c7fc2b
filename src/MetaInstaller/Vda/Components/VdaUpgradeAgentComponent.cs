namespace Obrotro.MetaInstaller.Vda.Components
{
    /// <summary>
    /// The VDA Upgrade Agent (later VDA upgrades from the site).
    /// </summary>
    public class VdaUpgradeAgentComponent : OptionalComponent
    {
        public VdaUpgradeAgentComponent(InstallationManager manager)
            : base(manager, "Obrotro VDA Upgrade Agent", @"x64\Virtual Desktop Components\VdaUpgradeAgent_x64.msi", "{25C3B7AE-7002-4DA9-AD21-20E79792A33B}", "{F9F20BCB-9482-43AD-952A-0BD30BE2C9B8}")
        {
        }
    }
}

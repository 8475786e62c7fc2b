using System.Collections.Generic;

namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// Installs (or removes) the given component groups and returns the overall result.
    /// </summary>
    public delegate InstallResult DoInstall(ICollection<IInstallableComponentGroup> componentGroups);
}

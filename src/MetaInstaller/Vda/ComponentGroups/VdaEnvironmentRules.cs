namespace Obrotro.MetaInstaller.Vda.ComponentGroups
{
    using System.Collections.Generic;

    using Obrotro.MetaInstaller.Vda.Components;

    /// <summary>
    /// What the machine's environment (<see cref="InstallerUserPrefs.VdaEnvironmentMode"/>) changes in a VDA group.
    /// </summary>
    internal static class VdaEnvironmentRules
    {
        /// <summary>
        /// Adds the Machine Identity Service to <paramref name="components"/> for a Machine Creation Services image,
        /// and takes it out otherwise.
        /// </summary>
        internal static void ApplyTo(ICollection<IInstallableComponent> components, InstallationManager manager)
        {
            var prefs = InstallationEnvironment.UserPrefs;
            if (prefs == null)
            {
                return;
            }

            var machineIdentity = manager.GetComponent<MpsComponent>();
            var mcs = prefs.VdaEnvironmentMode == VdaEnvironment.MasterMcs;
            if (mcs && !components.Contains(machineIdentity))
            {
                components.Add(machineIdentity);
            }
            else if (!mcs)
            {
                components.Remove(machineIdentity);
            }
        }
    }
}

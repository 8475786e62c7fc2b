namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// One package the installer can install: what Windows Installer has registered for it on this machine and
    /// whether it can be installed here.
    /// </summary>
    public interface IInstallableComponent
    {
        /// <summary>
        /// Gets the product name shown in the progress and summary lists.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a value indicating whether the component is installed before every component group (SQL Server Express, ...).
        /// </summary>
        bool IsPrerequisite { get; }

        /// <summary>
        /// Gets a value indicating whether running the component now removes it rather than installs it.
        /// </summary>
        bool PerformsRemoval { get; }

        /// <summary>
        /// Gets a value indicating whether the version on this media (or a newer one) is installed.
        /// </summary>
        bool AlreadyInstalled { get; }

        /// <summary>
        /// Gets a value indicating whether any version is installed.
        /// </summary>
        bool AVersionIsInstalled { get; }

        /// <summary>
        /// Determines whether the component can be installed on this machine's Windows release.
        /// </summary>
        bool CanInstallOnThisMachine();
    }
}

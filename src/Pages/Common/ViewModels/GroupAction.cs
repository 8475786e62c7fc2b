namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// The action that the installation is performing on the current component group.
    /// </summary>
    public enum GroupAction
    {
        Install,
        Remove,
        /// <summary>
        /// Drives only the first post-install task, never a component group entry.
        /// </summary>
        InitServices
    }
}

namespace Obrotro.MetaInstaller
{
    using System.Windows;

    /// <summary>
    /// The windows of the running setup program: the launcher (AutoRun) window and the wizard window.
    /// </summary>
    public static class MetaInstallerWpfApplication
    {
        /// <summary>
        /// The window that holds the launcher's view model (its DataContext); null until the launcher is first shown.
        /// </summary>
        public static Window AutoRunWindow { get; set; }

        /// <summary>
        /// The wizard window; its DataContext is the product's main window view model.
        /// </summary>
        public static Window MetaInstallerWindow { get; set; }
    }
}

namespace Obrotro.MetaInstaller.Analytics
{
    /// <summary>
    /// Types of package events recorded by the installer's analytics session.
    /// </summary>
    public static class PkgEventType
    {
        public const string UIPageTransition = "UIPage";
    }
}

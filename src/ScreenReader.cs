using Obrotro.MetaInstaller.UI.Common.Utilities;

namespace Obrotro.MetaInstaller.UI
{
    /// <summary>
    /// Tells the views whether a screen reader is running.
    /// </summary>
    public static class ScreenReader
    {
        public static bool Enabled
        {
            // Nothing is cached here; each read asks ApiUtilities again.
            get { return ApiUtilities.ScreenReaderIsActive; }
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Obrotro.MetaInstaller.UI.Common.Utilities
{
    /// <summary>
    /// Windows API helpers of the views.
    /// </summary>
    public static class ApiUtilities
    {
        private const uint SPI_GETSCREENREADER = 0x0046;

        /// <summary>
        /// True when Windows reports that a screen reader (Narrator, JAWS, NVDA, ...) is running.
        /// False where the Windows API cannot be had.
        /// </summary>
        public static bool ScreenReaderIsActive
        {
            get
            {
                try
                {
                    int active = 0;
                    return SystemParametersInfo(SPI_GETSCREENREADER, 0, ref active, 0) && active != 0;
                }
                catch (DllNotFoundException)
                {
                    return false;
                }
                catch (EntryPointNotFoundException)
                {
                    return false;
                }
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref int pvParam, uint fWinIni);
    }
}

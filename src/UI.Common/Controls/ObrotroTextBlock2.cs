using System.Windows.Controls;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// Text block of the installer pages (focusable where a page sets <c>Focusable</c>, so screen readers read it).
    /// </summary>
    public class ObrotroTextBlock2 : TextBlock
    {
    }
}

// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): a panel with a header above its content.
using System.Windows.Controls;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// A page panel: optional <c>Header</c> above one content element (drawn by the theme of <see cref="HeaderedContentControl"/>).
    /// </summary>
    public class HeaderedPanel : HeaderedContentControl
    {
    }
}

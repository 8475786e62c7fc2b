// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): accessible text block.
using System.Windows;
using System.Windows.Controls;

namespace Obrotro.Console.CommonControls.Text
{
    /// <summary>
    /// A <see cref="TextBlock"/> that can take keyboard focus, so that a screen reader reads it when a view focuses it
    /// (e.g. an error message that has just appeared).
    /// </summary>
    public class ObrotroTextBlock : TextBlock
    {
        static ObrotroTextBlock()
        {
            FocusableProperty.OverrideMetadata(typeof(ObrotroTextBlock), new FrameworkPropertyMetadata(true));
        }
    }
}

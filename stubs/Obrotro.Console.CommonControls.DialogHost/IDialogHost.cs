// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): where dialogs are shown.
using System.Windows;

namespace Obrotro.Console.CommonControls.DialogHost
{
    /// <summary>
    /// Tells the message dialog which element's window owns the dialogs it shows.
    /// </summary>
    public interface IDialogHost
    {
        /// <summary>
        /// An element inside the owning window (or that window itself); null for the application's active or main window.
        /// </summary>
        DependencyObject Owner { get; }
    }
}

// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): dialog host for an element.
using System.Windows;

namespace Obrotro.Console.CommonControls.DialogHost
{
    /// <summary>
    /// Dialogs are owned by the window that holds <c>owner</c> when they are shown; with a null owner (or one not in a shown
    /// window yet), by the application's active or main window.
    /// </summary>
    public class DefaultDialogHost : IDialogHost
    {
        private readonly DependencyObject _owner;

        public DefaultDialogHost(FrameworkElement owner)
        {
            this._owner = owner;
        }

        public DependencyObject Owner
        {
            get { return this._owner; }
        }
    }
}

// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): focus help for screen readers.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Obrotro.Console.CommonControls.Tools
{
    public static class ScreenReaderTools
    {
        /// <summary>
        /// Moves keyboard focus to the first focusable element of the newest shown window of the application,
        /// so that a screen reader starts reading there.
        /// </summary>
        public static void SetInitialFocus()
        {
            var application = Application.Current;
            if (application == null)
            {
                return;
            }

            var window = application.Windows.OfType<Window>().LastOrDefault(w => w.IsVisible);
            if (window == null)
            {
                return;
            }

            window.Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                new Action(() => window.MoveFocus(new TraversalRequest(FocusNavigationDirection.First))));
        }
    }
}

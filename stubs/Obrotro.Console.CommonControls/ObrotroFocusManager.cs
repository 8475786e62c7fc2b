// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): logical focus helpers.
using System.Windows;
using System.Windows.Input;

namespace Obrotro.Console.CommonControls
{
    public static class ObrotroFocusManager
    {
        /// <summary>
        /// With <paramref name="value"/> true, makes <paramref name="element"/> the focused element of its focus scope
        /// (which also gives it keyboard focus when that scope is active); with false, takes that role away from it if it has it.
        /// </summary>
        public static void SetFocusedElement(DependencyObject element, bool value)
        {
            var inputElement = element as IInputElement;
            var scope = FocusManager.GetFocusScope(element);
            if (inputElement == null || scope == null)
            {
                return;
            }

            if (value)
            {
                FocusManager.SetFocusedElement(scope, inputElement);
            }
            else if (FocusManager.GetFocusedElement(scope) == inputElement)
            {
                FocusManager.SetFocusedElement(scope, null);
            }
        }
    }
}

// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): buttons of the message dialog.
namespace Obrotro.Console.CommonControls.Services
{
    /// <summary>
    /// The button the user pressed to end a message dialog.
    /// </summary>
    public enum MessageDialogButton
    {
        Ok,
        Cancel
    }
}

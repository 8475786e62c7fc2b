// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): icons of the message dialog.
namespace Obrotro.Console.CommonControls.Services
{
    /// <summary>
    /// The icon a message dialog shows beside its text.
    /// </summary>
    public enum MessageDialogIcon
    {
        None,
        Information,
        Question,
        Warning,
        Error
    }
}

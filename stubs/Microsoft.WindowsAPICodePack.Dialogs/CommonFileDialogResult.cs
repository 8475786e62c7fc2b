// Stand-in for Microsoft.WindowsAPICodePack (Windows API Code Pack), which the program does not ship: result of a file/folder dialog.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }
}

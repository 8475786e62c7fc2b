using Microsoft.WindowsAPICodePack.Dialogs;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// Lets the user pick a folder (the Windows folder browser), starting at <see cref="SelectedPath"/>.
    /// </summary>
    public class OpenFolderDialog
    {
        /// <summary>
        /// The folder shown first; after <see cref="ShowDialog"/> returned <see cref="CommonFileDialogResult.Ok"/>, the folder chosen.
        /// </summary>
        public string SelectedPath { get; set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = true;
                if (!string.IsNullOrEmpty(this.SelectedPath))
                {
                    dialog.SelectedPath = this.SelectedPath;
                }

                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }

                this.SelectedPath = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}

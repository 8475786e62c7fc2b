namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    using System;
    using System.Diagnostics;
    using Obrotro.Console.CommonControls;
    using Obrotro.Console.CommonControls.Commands;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Obrotro.MetaInstaller.Properties;
    using Obrotro.MetaInstaller.UI.Resources;

    /// <summary>
    /// The view model for the WinRM confirmation dialog.  This dialog appears when an option is selected that requires a service that is
    /// locked (because of automatic deployment).
    /// </summary>
    public class WinRMViewModel : ViewModelBase
    {
        public SimpleCommand LinkCommand { get; private set; }

        public WinRMViewModel()
        : base(InstallationEnvironment.Container)
        {
            this.LinkCommand = new SimpleCommand(this.Link);
        }

        /// <summary>
        /// Opens the WinRMDialog_Link string through the shell with the "open" verb. A failed start
        /// is only logged, and the process object is disposed either way.
        /// </summary>
        private void Link()
        {
            var p = new Process();
            // Shell execution lets a target that is not an executable open in its associated
            // program.
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.FileName = PageStrings.WinRMDialog_Link;
            p.StartInfo.Verb = "open";
            try
            {
                p.Start();
            }
            catch (Exception ex)
            {
                Log.TraceErr(ex.ToString());
                Log.TraceErr(ex.StackTrace);
            }

            p.Dispose();
        }
    }
}

/*
 * Presents a component installation failure in a dialog. It shows the failure reason, lets the
 * user open the component log in Notepad when the file exists, and lets the user open a failure
 * article when a link is present. Whether the log and link commands are enabled is fixed once at
 * construction from the exception's data.
 */
using Obrotro.Console.CommonControls;
using Obrotro.Console.CommonControls.Commands;
using Obrotro.MetaInstaller.Exceptions;
using Microsoft.Practices.Unity;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    class ExceptionViewModel : WindowBaseViewModel
    {
        bool _logExists;
        bool _showArticleLink;

        public ExceptionViewModel(IUnityContainer container, string title, ComponentInstallException ex)
                : base(container, title)
        {
            this.ArticleTarget = ex.ComponentFailureArticleLink;
            // An empty or null link hides the article link and disables its command.
            if(!string.IsNullOrEmpty(ArticleTarget))
            {
                ShowArticleLink = true;
            }
            else
            {
                ShowArticleLink = false;
            }
            this.Message = ex.ComponentFailureReason;
            this.LogPath = ex.ComponentLog;
            // Checked only once, so a log file created after the dialog opens stays unavailable.
            this.ShowLogFile = File.Exists(LogPath);

            this.OkCommand = new DelegateCommand(o => Close(false), o => true);
            // Both CanExecute lambdas read the backing fields that the constructor set through
            // ShowLogFile and ShowArticleLink.
            this.OpenLogCommand = new DelegateCommand(o => Process.Start("notepad.exe", LogPath), o => _logExists);
            this.OpenArticleCommand = new DelegateCommand(o => CoreUtilities.OpenUrl(ex.ComponentFailureArticleLink), o => _showArticleLink);
        }

        public ICommand OkCommand { get; private set; }

        public ICommand OpenLogCommand { get; private set; }

        public ICommand OpenArticleCommand { get; private set; }

        public string Message { get { return PropertyBag.GetAuto<string>(); } set { PropertyBag.SetAuto(value); } }

        public string LogPath { get { return PropertyBag.GetAuto<string>(); } set { PropertyBag.SetAuto(value); } }

        public bool ShowLogFile { get { return _logExists;} set { _logExists = value; } }

        public bool ShowArticleLink { get { return _showArticleLink; } set { _showArticleLink = value; } }

        public string ArticleLink { get { return PropertyBag.GetAuto<string>(); } set { PropertyBag.SetAuto(value); } }

        public string ArticleTarget { get { return PropertyBag.GetAuto<string>(); } set { PropertyBag.SetAuto(value); } }
    }
}

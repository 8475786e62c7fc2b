/*
 * Backs a simple message dialog with text before and after a link, an OK command that is always
 * enabled and closes the dialog, and a command that opens the link target URL.
 */
using Obrotro.Console.CommonControls;
using Obrotro.Console.CommonControls.Commands;
using Microsoft.Practices.Unity;
using System.Windows.Input;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    class DialogViewModel : WindowBaseViewModel
    {
        public DialogViewModel(IUnityContainer container, string title, string startMessage, string linkText, string linkTarget, string endMessage = "")
                : base(container, title)
        {
            // ArticleTarget holds the link's display text, and the URL itself is kept only in the
            // command closure below.
            this.ArticleTarget = linkText;
            this.StartMessage = startMessage;
            this.EndMessage = endMessage;

            this.OkCommand = new DelegateCommand(o => Close(false), o => true);
            this.OpenArticleCommand = new DelegateCommand(o => CoreUtilities.OpenUrl(linkTarget));
        }

        public ICommand OkCommand { get; private set; }

        public ICommand OpenArticleCommand { get; private set; }
        public string StartMessage { get { return PropertyBag.GetAuto<string>(); } set { PropertyBag.SetAuto(value); } }

        public string EndMessage { get { return PropertyBag.GetAuto<string>(); } set { PropertyBag.SetAuto(value); } }

        public string ArticleTarget { get { return PropertyBag.GetAuto<string>(); } set { PropertyBag.SetAuto(value); } }
    }
}

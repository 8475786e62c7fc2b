// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): a message for the message dialog.

namespace Obrotro.Console.CommonControls.Services
{
    /// <summary>
    /// A text message (held by its <see cref="SimpleMessageViewModel"/>) for <see cref="IMessageDialog.ShowOkCancelMessage"/>
    /// and <see cref="IMessageDialog.ShowQuestion(DialogHost.IDialogHost, SimpleMessage)"/>.
    /// </summary>
    public class SimpleMessage
    {
        public SimpleMessage(SimpleMessageViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        public SimpleMessageViewModel ViewModel { get; private set; }
    }
}

// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): the message dialog service.
using System;
using System.Collections.ObjectModel;
using Obrotro.Console.CommonControls.DialogHost;

namespace Obrotro.Console.CommonControls.Services
{
    /// <summary>
    /// Shows modal message windows owned by the window of an <see cref="IDialogHost"/>.
    /// </summary>
    public interface IMessageDialog
    {
        /// <summary>
        /// Shows <paramref name="message"/> with one button per caption; returns the index of the button pressed,
        /// or -1 when the window was closed without pressing one. The first button is the default.
        /// </summary>
        int ShowMessage(IDialogHost host, MessageDialogIcon icon, string message, Collection<string> buttons);

        /// <summary>
        /// As <see cref="ShowMessage(IDialogHost, MessageDialogIcon, string, Collection{string})"/>, with the button at
        /// index <paramref name="defaultButton"/> as the default (focused, pressed by Enter).
        /// </summary>
        int ShowMessage(IDialogHost host, MessageDialogIcon icon, string message, Collection<string> buttons, int defaultButton);

        /// <summary>
        /// Shows <paramref name="viewModel"/> (rendered by its data template) with an OK button.
        /// </summary>
        void ShowMessage(IDialogHost host, object viewModel);

        /// <summary>
        /// Shows <paramref name="viewModel"/> (rendered by its data template) in a window of its own. A
        /// <see cref="WindowBaseViewModel"/> ends the window itself: true when it closed with <c>Close(false)</c>;
        /// any other view model gets an OK button: true when it was pressed.
        /// </summary>
        bool Show(IDialogHost host, object viewModel);

        /// <summary>
        /// Shows <paramref name="message"/> with OK and Cancel; Cancel also when the window was closed without a button.
        /// </summary>
        MessageDialogButton ShowOkCancelMessage(IDialogHost host, SimpleMessage message);

        /// <summary>
        /// Asks <paramref name="message"/> with Yes and No; true for Yes.
        /// </summary>
        bool ShowQuestion(IDialogHost host, SimpleMessage message);

        /// <summary>
        /// Asks <paramref name="message"/> with Yes and No; true for Yes.
        /// </summary>
        bool ShowQuestion(IDialogHost host, string message);

        void ShowError(IDialogHost host, string message);

        /// <summary>
        /// Shows the message of <paramref name="exception"/> as an error.
        /// </summary>
        void ShowError(IDialogHost host, Exception exception);

        /// <summary>
        /// Runs <paramref name="action"/> on a worker thread while a modal progress window is shown; returns when it is done
        /// and throws what it threw.
        /// </summary>
        void ShowProgressWindow(IDialogHost host, Action action);
    }
}

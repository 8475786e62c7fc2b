// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): base of view models shown as a dialog window.
using System;
using Microsoft.Practices.Unity;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// Base of view models that <see cref="IMessageDialog.Show"/> shows in a window of their own: the window has
    /// <see cref="Title"/>, and <see cref="Close"/> ends it (Show returns true unless the window was closed as cancelled).
    /// </summary>
    public class WindowBaseViewModel : ViewModelBase
    {
        private readonly string _title;
        private bool _cancelled = true;
        private IDialogHost _windowHost;
        private EventHandler _closeRequested;

        public WindowBaseViewModel(IUnityContainer container, string title)
            : base(container)
        {
            this._title = title;
        }

        /// <summary>
        /// Title of the dialog window.
        /// </summary>
        public string Title
        {
            get { return this._title; }
        }

        /// <summary>
        /// False once <see cref="Close"/> was called with <c>cancelled</c> false.
        /// </summary>
        internal bool Cancelled
        {
            get { return this._cancelled; }
            set { this._cancelled = value; }
        }

        /// <summary>
        /// Host of the window that shows this view model while it is shown (set by the message dialog).
        /// </summary>
        internal IDialogHost WindowHost
        {
            get { return this._windowHost; }
            set { this._windowHost = value; }
        }

        internal event EventHandler CloseRequested
        {
            add { this._closeRequested += value; }
            remove { this._closeRequested -= value; }
        }

        /// <summary>
        /// Host for dialogs opened from this view model: its own window while shown, else the container's host.
        /// </summary>
        protected IDialogHost DialogHost
        {
            get { return this._windowHost ?? this.Container.Resolve<IDialogHost>(); }
        }

        protected IMessageDialog MessageDialog
        {
            get { return this.Container.Resolve<IMessageDialog>(); }
        }

        /// <summary>
        /// Ends the window that shows this view model; <paramref name="cancelled"/> true means the user backed out.
        /// </summary>
        protected void Close(bool cancelled)
        {
            this._cancelled = cancelled;
            var closeRequested = this._closeRequested;
            if (closeRequested != null)
            {
                closeRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows the collected <paramref name="errors"/> together in one error message.
        /// </summary>
        protected void ShowErrorMessages(UIErrorCollection errors)
        {
            if (errors == null || errors.Count == 0)
            {
                return;
            }

            this.MessageDialog.ShowError(this.DialogHost, string.Join(Environment.NewLine, errors));
        }
    }
}

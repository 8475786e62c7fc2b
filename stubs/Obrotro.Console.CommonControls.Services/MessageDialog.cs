// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): the message dialog service,
// showing a modal MessageWindow owned by the window of the dialog host.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using Obrotro.Console.CommonControls.DialogHost;

namespace Obrotro.Console.CommonControls.Services
{
    /// <summary>
    /// <see cref="IMessageDialog"/> with real WPF windows. May be called from any thread: the windows are shown on the
    /// application's UI thread.
    /// </summary>
    public class MessageDialog : IMessageDialog
    {
        public int ShowMessage(IDialogHost host, MessageDialogIcon icon, string message, Collection<string> buttons)
        {
            return this.ShowMessage(host, icon, message, buttons, 0);
        }

        public int ShowMessage(IDialogHost host, MessageDialogIcon icon, string message, Collection<string> buttons, int defaultButton)
        {
            return ShowText(host, icon, message, buttons, defaultButton);
        }

        public void ShowMessage(IDialogHost host, object viewModel)
        {
            ShowViewModelWithOk(host, viewModel);
        }

        public bool Show(IDialogHost host, object viewModel)
        {
            var windowViewModel = viewModel as WindowBaseViewModel;
            if (windowViewModel == null)
            {
                return ShowViewModelWithOk(host, viewModel);
            }

            return OnUiThread(() =>
            {
                var window = new MessageWindow(FindOwner(host), windowViewModel.Title);
                window.SetViewModel(windowViewModel);

                EventHandler closeRequested = (sender, args) => window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (window.IsVisible)
                    {
                        window.Close();
                    }
                }));

                var outerHost = windowViewModel.WindowHost;
                windowViewModel.Cancelled = true;
                windowViewModel.WindowHost = new DefaultDialogHost(window);
                windowViewModel.CloseRequested += closeRequested;
                try
                {
                    window.ShowDialog();
                }
                finally
                {
                    windowViewModel.CloseRequested -= closeRequested;
                    windowViewModel.WindowHost = outerHost;
                }

                return !windowViewModel.Cancelled;
            });
        }

        public MessageDialogButton ShowOkCancelMessage(IDialogHost host, SimpleMessage message)
        {
            var buttons = new[] { MessageDialogStrings.Ok, MessageDialogStrings.Cancel };
            int pressed = ShowText(host, MessageDialogIcon.None, MessageOf(message), buttons, 0);
            return pressed == 0 ? MessageDialogButton.Ok : MessageDialogButton.Cancel;
        }

        public bool ShowQuestion(IDialogHost host, SimpleMessage message)
        {
            return this.ShowQuestion(host, MessageOf(message));
        }

        public bool ShowQuestion(IDialogHost host, string message)
        {
            var buttons = new[] { MessageDialogStrings.Yes, MessageDialogStrings.No };
            return ShowText(host, MessageDialogIcon.Question, message, buttons, 0) == 0;
        }

        public void ShowError(IDialogHost host, string message)
        {
            ShowText(host, MessageDialogIcon.Error, message, new[] { MessageDialogStrings.Ok }, 0);
        }

        public void ShowError(IDialogHost host, Exception exception)
        {
            this.ShowError(host, exception.Message);
        }

        public void ShowProgressWindow(IDialogHost host, Action action)
        {
            ExceptionDispatchInfo failure = null;
            OnUiThread(() =>
            {
                var window = new MessageWindow(FindOwner(host), null);
                window.SetProgress();
                window.CanClose = false;
                bool started = false;
                window.ContentRendered += (sender, args) =>
                {
                    if (started)
                    {
                        return;
                    }

                    started = true;
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception e)
                        {
                            failure = ExceptionDispatchInfo.Capture(e);
                        }

                        window.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            window.CanClose = true;
                            window.Close();
                        }));
                    });
                };
                window.ShowDialog();
                return true;
            });

            if (failure != null)
            {
                failure.Throw();
            }
        }

        private static string MessageOf(SimpleMessage message)
        {
            return message.ViewModel.Message;
        }

        private static int ShowText(IDialogHost host, MessageDialogIcon icon, string message, IList<string> buttons, int defaultButton)
        {
            return OnUiThread(() =>
            {
                var window = new MessageWindow(FindOwner(host), null);
                window.SetIcon(icon);
                window.SetText(message);
                window.AddButtons(buttons, defaultButton);
                window.ShowDialog();
                return window.PressedButton;
            });
        }

        private static bool ShowViewModelWithOk(IDialogHost host, object viewModel)
        {
            return OnUiThread(() =>
            {
                var window = new MessageWindow(FindOwner(host), null);
                window.SetViewModel(viewModel);
                window.AddButtons(new[] { MessageDialogStrings.Ok }, 0);
                window.ShowDialog();
                return window.PressedButton == 0;
            });
        }

        /// <summary>
        /// The shown window that holds the host's element; else the application's active or main window; null when none is shown.
        /// </summary>
        private static Window FindOwner(IDialogHost host)
        {
            Window window = null;
            var owner = host != null ? host.Owner : null;
            if (owner != null)
            {
                window = Window.GetWindow(owner);
            }

            var application = Application.Current;
            if ((window == null || !window.IsVisible) && application != null)
            {
                window = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
            }

            return window != null && window.IsVisible ? window : null;
        }

        /// <summary>
        /// Runs <paramref name="show"/> on the application's UI thread (here when there is no application).
        /// </summary>
        private static T OnUiThread<T>(Func<T> show)
        {
            var application = Application.Current;
            var dispatcher = application != null ? application.Dispatcher : null;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(show);
            }

            return show();
        }
    }
}

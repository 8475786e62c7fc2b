// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): the window of the message dialog,
// built in code: icon and text (or a view model rendered by its data template) above a row of buttons.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;

namespace Obrotro.Console.CommonControls.Services
{
    internal sealed class MessageWindow : Window
    {
        private readonly Image _icon;
        private readonly ContentPresenter _body;
        private readonly StackPanel _buttons;
        private int _pressedButton = -1;
        private bool _canClose = true;

        /// <summary>
        /// A window owned by <paramref name="owner"/> (none when null) with <paramref name="title"/> (null: the owner's title).
        /// </summary>
        internal MessageWindow(Window owner, string title)
        {
            this.Title = title ?? (owner != null ? owner.Title : string.Empty);
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.MinWidth = 320;
            this.MaxWidth = 640;
            if (owner != null)
            {
                this.Owner = owner;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            this._buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 16, 0, 0)
            };
            DockPanel.SetDock(this._buttons, Dock.Bottom);

            this._icon = new Image
            {
                Width = 32,
                Height = 32,
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Visibility = Visibility.Collapsed
            };
            DockPanel.SetDock(this._icon, Dock.Left);

            this._body = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };

            var layout = new DockPanel { Margin = new Thickness(16), LastChildFill = true };
            layout.Children.Add(this._buttons);
            layout.Children.Add(this._icon);
            layout.Children.Add(this._body);
            this.Content = layout;
        }

        /// <summary>
        /// Index of the button pressed; -1 while none was.
        /// </summary>
        internal int PressedButton
        {
            get { return this._pressedButton; }
        }

        /// <summary>
        /// False keeps the window open when the user tries to close it.
        /// </summary>
        internal bool CanClose
        {
            get { return this._canClose; }
            set { this._canClose = value; }
        }

        internal void SetIcon(MessageDialogIcon icon)
        {
            Icon systemIcon;
            switch (icon)
            {
                case MessageDialogIcon.Information:
                    systemIcon = SystemIcons.Information;
                    break;
                case MessageDialogIcon.Question:
                    systemIcon = SystemIcons.Question;
                    break;
                case MessageDialogIcon.Warning:
                    systemIcon = SystemIcons.Warning;
                    break;
                case MessageDialogIcon.Error:
                    systemIcon = SystemIcons.Error;
                    break;
                default:
                    this._icon.Visibility = Visibility.Collapsed;
                    return;
            }

            this._icon.Source = Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            this._icon.Visibility = Visibility.Visible;
        }

        internal void SetText(string text)
        {
            this._body.Content = new TextBlock
            {
                Text = text ?? string.Empty,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 540,
                Focusable = true
            };
        }

        /// <summary>
        /// Shows <paramref name="viewModel"/>; the data templates in the resources render it.
        /// </summary>
        internal void SetViewModel(object viewModel)
        {
            this._body.Content = viewModel;
        }

        internal void SetProgress()
        {
            this._body.Content = new ProgressBar { IsIndeterminate = true, Width = 280, Height = 18 };
        }

        /// <summary>
        /// Adds one button per caption; pressing one records its index and closes the window.
        /// </summary>
        internal void AddButtons(IList<string> captions, int defaultButton)
        {
            for (int i = 0; i < captions.Count; i++)
            {
                int index = i;
                var button = new Button
                {
                    Content = captions[i],
                    MinWidth = 80,
                    Margin = new Thickness(8, 0, 0, 0),
                    Padding = new Thickness(12, 3, 12, 3),
                    IsDefault = i == defaultButton
                };
                button.Click += (sender, args) =>
                {
                    this._pressedButton = index;
                    this.Close();
                };
                if (button.IsDefault)
                {
                    this.Loaded += (sender, args) => button.Focus();
                }

                this._buttons.Children.Add(button);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!this._canClose)
            {
                e.Cancel = true;
            }

            base.OnClosing(e);
        }
    }
}

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Obrotro.Console.CommonControls.Commands;
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using System;
using Obrotro.MetaInstaller.UI.Common.Controls;

/// <summary>
/// Provides requested view model logic
/// </summary>
namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// Component's view model used for providing requested text content
    /// </summary>
    public sealed class MoreInfoViewModel : BaseViewModel 
    {
        private string _text;
        private string _linkText;
        /// <summary>
        /// Fixed at construction. A null or empty target makes OpenLinkCommand do nothing.
        /// </summary>
        private readonly string _linkTarget;
        private bool _isVisible;
        private PopupStyle _popupStyle;

        /// <summary>
        /// Creates an instance of <see cref="MoreInfoViewModel"/> class
        /// </summary>
        /// <param name="text">more info text content</param>
        public MoreInfoViewModel(string text) : this(text, null, null) { }

        /// <summary>
        /// Creates an instance of <see cref="MoreInfoViewModel"/> class
        /// </summary>
        /// <param name="text">more info text content</param>
        /// <param name="linkText">link text to be shown</param>
        /// <param name="linkTarget">link target to be opened in default web browser if clicked. Format: https://www.example.com</param>
        public MoreInfoViewModel(string text, string linkText, string linkTarget)
        {
            OpenLinkCommand = new SimpleCommand(OpenLinkCommandExecute);
            _linkTarget = linkTarget; 
           
            // Text and LinkText have private setters, so both are set only here.
            Text = text;
            LinkText = linkText;
        }

        /// <summary>
        /// Command to be executed to open the requested url (if any)
        /// </summary>
        public SimpleCommand OpenLinkCommand { get; private set; }

        /// <summary>
        /// Text of the page this component is being part of
        /// </summary>
        public string Text 
        { 
            get { return _text; }
            private set 
            { 
                OnPropertyChanged(ref _text, value, () => Text); 
            } 
        }

        /// <summary>
        /// Text of the link button
        /// If set, the link will be shown
        /// </summary>
        public string LinkText { get { return _linkText; } private set { OnPropertyChanged(ref _linkText, value, () => LinkText); } }

        /// <summary>
        /// Setting to <c>true</c> will cause the popup to be triggered.
        /// </summary>
        public bool IsVisible { get { return _isVisible; } set { OnPropertyChanged(ref _isVisible, value, () => IsVisible); } }

        /// <summary>
        /// Style of the popup
        /// </summary>
        public PopupStyle PopupStyle
        {
            get { return _popupStyle; }
            set
            {
                OnPropertyChanged(ref _popupStyle, value, () => PopupStyle);
            }
        }

        /// <summary>
        /// Execute the command to open the requested url (if any).
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Wrapping process.Start for all exceptions")]
        private void OpenLinkCommandExecute()
        {
            // With no target there is nothing to open. The command stays executable and simply
            // returns.
            if (string.IsNullOrEmpty(_linkTarget))
            {
                return;
            }

            // Shell execute with the "open" verb lets the shell choose the handler for the target,
            // such as the default browser for a URL. The target is not run as a child process with
            // redirected output.
            var process = new Process
            {
                StartInfo =
                {
                    UseShellExecute = true,
                    RedirectStandardOutput = false,
                    FileName = _linkTarget,
                    Verb = "open"
                }
            };
            // A failed launch is only traced. No error reaches the user, and the popup state is
            // unchanged.
            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
            }

            // Runs after both success and a caught failure. It releases this Process object's
            // handle; a browser that was started keeps running.
            process.Dispose();
        }
    }
}

/*
 * Drives a dialog where the user enters an identity token that is checked with a telemetry service
 * before the dialog closes. OK is enabled only while a token is present, and its enabled state is
 * rechecked on every token change. Validation runs inside a progress window. A thrown error shows
 * an error dialog and leaves the dialog open, an invalid token shows an inline message, and only a
 * valid token closes the dialog.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Obrotro.Console.CommonControls;
using Obrotro.Console.CommonControls.Commands;
using Obrotro.MetaInstaller.Exceptions;
using Obrotro.MetaInstaller.UI.Resources;
using Microsoft.Practices.Unity;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    class CredentialsViewModel : WindowBaseViewModel
    {
        /// <summary>
        /// Populate credentials. Required for dependencies.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="title">Title of the dialog.</param>
        public CredentialsViewModel(IUnityContainer container, string title)
            : base(container, title)
        {
            var okCommand = new DelegateCommand(o => OkCommandExecute(), CanExecuteOk);
            OkCommand = okCommand;
            // Cancel closes with true, while a successful OK closes with false.
            CancelCommand = new DelegateCommand(o => Close(true));

            // Re-evaluates CanExecuteOk each time the token changes, so OK enables as soon as text
            // is typed.
            RegisterOnPropertyChangedHandler(() => IdentityToken, okCommand.Update);
            CloudAuthURL = PageStrings.CloudAuthURL;
        }

        /// <summary>
        /// Valid if something was populated in the IdentityToken field.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExecuteOk(object obj)
        {
            return !string.IsNullOrEmpty(IdentityToken);
        }

        /// <summary>
        /// Verify credential access.
        /// </summary>
        private void OkCommandExecute()
        {
            var fUIErrorCollection = new UIErrorCollection();
            // Stays null when validation throws, which tells the code below that an error dialog
            // was already shown.
            bool? credentialsValid = null;

            MessageDialog.ShowProgressWindow(DialogHost, delegate()
                {
                    try
                    {
                        credentialsValid = TelemetryHelper.ValidateIdentityToken(IdentityToken);
                    }
                    catch (Exception ex)
                    {
                        string strErrMsg;
                        Exception ex1 = ex;
                        // Walks down the inner exceptions until it reaches a WebException or the
                        // end of the chain. For example, a wrapper around a WebException yields
                        // the network message. The check uses the exact type, so subclasses of
                        // WebException do not match.
                        while (ex1.InnerException != null && ex1.GetType() != typeof(System.Net.WebException))
                        {
                            ex1 = ex1.InnerException;
                        }
                        if (ex1.GetType() == typeof(System.Net.WebException))
                        {
                            strErrMsg = PageStrings.CEIPPage_Error_Network;
                        }
                        else
                        {
                            strErrMsg = PageStrings.CEIPPage_Error_CredentialValidation;
                        }

                        Log.TraceException(ex);
                        var metaInstallerException = new MetaInstallerException(strErrMsg, ex);

                        MessageDialog.ShowError(DialogHost, metaInstallerException);
                    }
                });

            // Validation threw and the error was already reported, so the dialog stays open
            // without a further message.
            if(credentialsValid == null)
            {
                return;
            }

            if (!credentialsValid.Value)
            {
                fUIErrorCollection.Add(PageStrings.Credentials_CredentialsInvalid);
                ShowErrorMessages(fUIErrorCollection);
                return;
            }

            // Everything seems to be all right, go ahead and close the window.
            Close(false);
        }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public string IdentityToken { get { return PropertyBag.GetAuto<string>(); } set { PropertyBag.SetAuto(value); } }

        public string CloudAuthURL { get; set; }
    }
}

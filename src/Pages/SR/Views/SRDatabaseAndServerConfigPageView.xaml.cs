using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.SR.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.SR.Views
{
    /// <summary>
    /// Shows the page that takes the Session Recording database and its SQL Server instance, and tests them.
    /// The database name box takes only what the page's name rule allows; the password goes to the page as it is typed.
    /// </summary>
    [DataTemplated(typeof(SRDatabaseAndServerConfigPageViewModel))]
    public partial class SRDatabaseAndServerConfigPageView
    {
        public SRDatabaseAndServerConfigPageView()
        {
            InitializeComponent();
            // Pasting raises no text-input events, so it is hooked separately to put pasted text
            // through the same name rule as typing.
            DataObject.AddPastingHandler(DatabaseNameTextBox, DatabaseNameTextBoxPasteValidate);

            // Refills the password box when the page is rebuilt. A null or empty stored value
            // leaves it blank.
            var storedPassword = SRDatabaseAndServerConfigPageViewModel.CurrentSRSQLPassword;
            if (storedPassword != null && !string.IsNullOrEmpty(storedPassword.Address))
            {
                PasswordBox.Password = storedPassword.Address;
            }
        }

        private void DatabaseNameTextBoxTextValidate(object sender, TextCompositionEventArgs e)
        {
            SRDatabaseAndServerConfigPageViewModel.DatabaseNameTextBoxTextValidate(sender, e);
        }

        private void DatabaseNameTextBoxKeyValidate(object sender, KeyEventArgs e)
        {
            SRDatabaseAndServerConfigPageViewModel.DatabaseNameTextBoxKeyValidate(sender, e);
        }

        private void DatabaseNameTextBoxPasteValidate(object sender, DataObjectPastingEventArgs e)
        {
            SRDatabaseAndServerConfigPageViewModel.DatabaseNameTextBoxPasteValidate(sender, e);
        }

        private void PasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            // The two password controls mirror each other. The inequality checks stop each change
            // handler from setting the other back without end.
            if (PasswordTextBox.Text != PasswordBox.Password)
            {
                PasswordTextBox.Text = PasswordBox.Password;
            }

            // The page gets both the plain and the secure form of the password on every change.
            SRDatabaseAndServerConfigPageViewModel.SQLPasswordChanged(PasswordBox.Password, PasswordBox.SecurePassword);
        }

        private void PasswordTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting the password box raises its PasswordChanged, which hands the password to the page.
            if (PasswordBox.Password != PasswordTextBox.Text)
            {
                PasswordBox.Password = PasswordTextBox.Text;
            }
        }
    }
}

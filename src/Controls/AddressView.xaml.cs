using Obrotro.Console.CommonControls;

namespace Obrotro.MetaInstaller.UI.Controls
{
    /// <summary>
    /// Shows one <see cref="AddressViewModel"/> in the address lists of the address pages.
    /// </summary>
    [DataTemplated(typeof(AddressViewModel))]
    public partial class AddressView
    {
        public AddressView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the keyboard focus to the address box.
        /// </summary>
        public void SetFocusOnFirstControl()
        {
            // Puts the cursor straight into this row's address text box.
            AddressTextBox.Focus();
        }
    }
}

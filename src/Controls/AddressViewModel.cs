using Obrotro.MetaInstaller.UI.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Controls
{
    /// <summary>
    /// One server address entered on an address page, with the state of its connection test.
    /// </summary>
    public class AddressViewModel : BaseViewModel
    {
        /// <summary>
        /// A new entry starts empty rather than null, but the setter accepts null, so readers still
        /// guard against it.
        /// </summary>
        private string _address = string.Empty;
        private bool _editing;
        private string _errorMessage;
        private int _index;
        /// <summary>
        /// Three states: null means untested, true means it answered, false means it failed.
        /// </summary>
        private bool? _testOnAddSuccess;
        private bool? _testSuccess;
        private bool _testing;

        /// <summary>
        /// Stored as typed; trimming and dropping blanks happen in UpdateControllerString and the
        /// validators.
        /// </summary>
        public string Address
        {
            get { return _address; }
            set { OnPropertyChanged(ref _address, value, () => Address); }
        }

        public bool Editing
        {
            get { return _editing; }
            set { OnPropertyChanged(ref _editing, value, () => Editing); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { OnPropertyChanged(ref _errorMessage, value, () => ErrorMessage); }
        }

        /// <summary>
        /// Gets or sets the position of the address in its list (1-based); 0 or -1 for the entry box.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { OnPropertyChanged(ref _index, value, () => Index); }
        }

        /// <summary>
        /// Gets or sets the result of the test made when the address was added (null: not tested).
        /// </summary>
        public bool? TestOnAddSuccess
        {
            get { return _testOnAddSuccess; }
            set { OnPropertyChanged(ref _testOnAddSuccess, value, () => TestOnAddSuccess); }
        }

        /// <summary>
        /// Gets or sets the result of the last test (null: not tested).
        /// </summary>
        public bool? TestSuccess
        {
            get { return _testSuccess; }
            set { OnPropertyChanged(ref _testSuccess, value, () => TestSuccess); }
        }

        public bool Testing
        {
            get { return _testing; }
            set { OnPropertyChanged(ref _testing, value, () => Testing); }
        }
    }
}

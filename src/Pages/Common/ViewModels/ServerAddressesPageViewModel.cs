/*
 * A wizard page view model for entering a list of server addresses, capped by _maxAddresses, with
 * commands to add, edit, save, delete and test entries. The constructor binds each command to a
 * handler and a can-execute check. The checks require a non-blank address and reject
 * case-insensitive duplicates. Adding or saving an entry starts a BackgroundWorker that runs the
 * string TestAddress overload, and completion clears the Testing flag and raises OnTestCompleted.
 * The Adding, AllowAdd and Editing flags are shared across the handlers, and the Next button is
 * recomputed whenever the collection or Editing changes.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using static Obrotro.MetaInstaller.InstallationEnvironment;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Controls;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.WizardFramework;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public class ServerAddressesPageViewModel : BasePageViewModel, IDisposable
    {

        private bool _allowAdd;
        private bool _adding;
        private bool _editing;

        private bool _disposed;
        /// <summary>
        /// Upper bound on entries; once an add brings the count to this value, AddAddress turns off
        /// both Adding and AllowAdd.
        /// </summary>
        internal int _maxAddresses = 8;
        /// <summary>
        /// Held while an address's test flags are reset and its worker is started.
        /// </summary>
        readonly object _testAddressLock = new object();
        /// <summary>
        /// Raised by TestAddressComplete with the tested item, which is null if the worker result
        /// was not an AddressViewModel.
        /// </summary>
        internal event Action<AddressViewModel> OnTestCompleted;

        public ServerAddressesPageViewModel(MainWindowViewModel mainWindowViewModel, VdaDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            AddCommand = new SimpleParameterCommand(AddAddress, AddAddressCanExecute);
            DeleteCommand = new SimpleParameterCommand(DeleteAddress, EditAddressCanExecute);
            EditCommand = new SimpleParameterCommand(EditAddress, EditAddressCanExecute);
            SaveCommand = new SimpleParameterCommand(SaveAddress, SaveAddressCanExecute);
            TestCommand = new SimpleParameterCommand(TestAddress, TestAddressCanExecute);

            // CurrentServerAddr backs the entry box; its Index is 0 when the list starts empty and
            // -1 otherwise.
            CurrentServerAddr = new AddressViewModel();
            if (AddressesCollection.Count == 0)
            {
                CurrentServerAddr.Index = 0;
            }
            else
            {
                CurrentServerAddr.Index = -1;
            }

            Adding = true;   // The Add button must be available from the start.
            AllowAdd = true; // Typing text in the TextBox for server address must enable the Add button from the start.
            Editing = false;

            // Keeps Next in step with adds and removals.
            AddressesCollection.CollectionChanged +=
               (sender, eventArgs) =>
               {
                  UpdateNextButtonState();
               };

            // Also recomputes Next when Editing flips, so starting an edit disables it.
            RegisterOnPropertyChangedHandler<Boolean>(() => Editing, UpdateNextButtonState);
        }

      #region Command callbacks

      /// <summary>
      /// Has a side effect: spaces are stripped and written back into the bound item, so "ctrl 01"
      /// becomes "ctrl01" before validation.
      /// </summary>
      private bool AddAddressCanExecute(object item)
      {
         var address = item as AddressViewModel;
         if ( address == null || AllowAdd == false )
         {
            return false;
         }

         // Remove any spaces from the input.
         string testaddress = address.Address;
         if (testaddress.Contains(" "))
         {
            testaddress = testaddress.Replace(" ", "");
            address.Address = testaddress;
         }
         bool valid = ValidateAddress(address.Address);

         // Duplicate check ignores case, so typing "CTRL01" is rejected when "ctrl01" is already
         // listed.
         return valid
             && (AddressesCollection.Where(addr => addr.Address.ToUpperInvariant() == address.Address.Trim().ToUpperInvariant()).Count() == 0);
      }

      /// <summary>
      /// Shared by Delete and Edit, so both are disabled while any entry is being edited.
      /// </summary>
      private bool EditAddressCanExecute(object arg)
      {
         return Editing == false;
      }

      private bool SaveAddressCanExecute(object item)
      {
         var address = item as AddressViewModel;
         if ( address == null )
         {
            return false;
         }

         // The ReferenceEquals test skips the entry whose Address is the very same string
         // instance, so an unchanged item under edit is not its own duplicate.
         bool valid = ValidateAddress(address.Address)
             && (AddressesCollection.Where(addr => addr.Address.Trim().ToUpperInvariant() == address.Address.Trim().ToUpperInvariant()
                                                && !ReferenceEquals(addr.Address, address.Address)).Count() == 0);
         return valid;
      }

      private bool TestAddressCanExecute(object item)
      {
         var address = item as AddressViewModel;
         // Test is blocked while a test for that item is already running.
         return address != null
             && address.Testing == false
             && ValidateAddress(address.Address);
      }

      /// <summary>
      /// Starts one background test per listed address; the tests run independently.
      /// </summary>
      public virtual void TestControllersAsync()
      {
         if (AddressesCollection != null)
         {
            foreach (AddressViewModel address in AddressesCollection)
            {
               TestAddress(address);
            }
         }
      }

      #endregion

      /// <summary>
      /// Copies the entry box into a new item, so later typing in the box does not change the
      /// listed entry.
      /// </summary>
      private void AddAddress(object item)
        {
            var address = item as AddressViewModel;
            if (address == null || string.IsNullOrEmpty(address.Address))
            {
                return;
            }

            var addressViewModel = new AddressViewModel
            {
               Address = address.Address.Trim(),
               TestSuccess = address.TestOnAddSuccess,
               TestOnAddSuccess = address.TestOnAddSuccess,
               ErrorMessage = address.ErrorMessage,
               Editing = false,
               Index = AddressesCollection.Count + 1
            };
            AddressesCollection.Add(addressViewModel);
            TestAddress(addressViewModel);

            // With the default cap of 8, adding the eighth entry sets both flags to false.
            AllowAdd = Adding = AddressesCollection.Count < _maxAddresses;
            // Forces command re-evaluation so the Add button reflects the new flags at once.
            SimpleParameterCommand.InvalidateRequerySuggested();

            // Clears the entry box for the next address.
            CurrentServerAddr.Testing = false;
            CurrentServerAddr.Address = string.Empty;

        }

        /// <summary>
        /// Removing the last entry resets the entry box Index to 0, matching the constructor's
        /// empty case.
        /// </summary>
        private void DeleteAddress(object item)
        {
            var address = item as AddressViewModel;
            if (address != null)
            {
                AddressesCollection.Remove(address);
                if (AddressesCollection.Count == 0)
                {
                   CurrentServerAddr.Index = 0;
                }
                // Adding is re-enabled only below the cap and when no edit is pending.
                if (AddressesCollection.Count < _maxAddresses && Editing == false)
                {
                    Adding = true;
                    AllowAdd = true;
                }

            }
        }

        /// <summary>
        /// Hides adding and marks both the page and the item as editing, which disables Next, Edit
        /// and Delete.
        /// </summary>
        private void EditAddress(object item)
        {
            var address = item as AddressViewModel;
            if (address != null)
            {
                Adding = false;
                Editing = true;
                address.Editing = true;

            }
        }

        /// <summary>
        /// Ends the edit, restores Adding if there is room, then retests the saved address.
        /// </summary>
        private void SaveAddress(object item)
        {
            var address = item as AddressViewModel;
            if (address == null || string.IsNullOrEmpty(address.Address))
            {
                return;
            }

            address.Editing = false;
            Editing = false;
            if (AddressesCollection.Count < _maxAddresses)
            {
                Adding = true;
            }

            TestAddress(address);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the item is not an AddressViewModel.
        /// </summary>
        internal virtual void TestAddress(object item)
        {
            var address = (AddressViewModel)item;
            TestAddressExecute(address, TestAddressComplete);
        }

        /// <summary>
        /// Results are reset to null and Testing set before the worker starts, so
        /// TestAddressCanExecute disables Test while it runs; with a null Address no worker is
        /// started.
        /// </summary>
        private void TestAddressExecute(object item, RunWorkerCompletedEventHandler completedHandler)
        {
            var address = (AddressViewModel)item;
            lock (_testAddressLock)
            {
                address.TestSuccess = null;
                address.TestOnAddSuccess = null;
                address.Testing = true;
                if (address.Address != null)
                {
                    using (var worker = new BackgroundWorker())
                    {
                        worker.DoWork += TestAddress;
                        worker.RunWorkerCompleted += completedHandler;
                        worker.RunWorkerAsync(address);
                    }
                }
            }
        }

        /// <summary>
        /// e.Result is the same item the worker received, set in the DoWork handler.
        /// </summary>
        private void TestAddressComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            var address = e.Result as AddressViewModel;
            if (address != null && address.Testing)
            {
                address.Testing = false;
            }
            OnTestCompleted?.Invoke(address);
        }

        /// <summary>
        /// Runs on the worker thread; the result is assigned first so the completion handler always
        /// gets the item.
        /// </summary>
        private void TestAddress(object sender, DoWorkEventArgs e)
        {
            var address = (AddressViewModel)e.Argument;
            e.Result = e.Argument;
            string errorMsgTemp;
            // TestOnAddSuccess is always written, while TestSuccess and ErrorMessage are copied
            // only if Testing is still set.
            address.TestOnAddSuccess = TestAddress(address.Address, out errorMsgTemp);
            if (address.Testing)
            {
                address.TestSuccess = address.TestOnAddSuccess;
                address.ErrorMessage = errorMsgTemp;
            }
        }

        public bool TestAddress(string address, out string errorMessage, CoreUtilities.TestAddressResult results = CoreUtilities.TestAddressResult.Default)
        {
            errorMessage = string.Empty;

            var isStandardIp = true;

            try
            {
                if (string.IsNullOrWhiteSpace(address))
                {
                   errorMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.TestAddressErrorAddressEmpty, address);
                   return false;
                }

                IPAddress.Parse(address);
            }
            catch (FormatException)
            {
                isStandardIp = false;
            }
            // Port stays -1 unless running as the VDA meta installer with a WCF port preference
            // set.
            int port = -1;
            if (CoreUtilities.IsVdaMetaInstaller)
            {
                if (UserPrefs.WcfPort.HasValue)
                {
                    port = UserPrefs.WcfPort.Value;
                }
            }
            return CoreUtilities.TestValidateAddress(address, port, out errorMessage, TestAddressFuntion, results, isStandardIp);
         }

      internal virtual int? serverPort
      {
         get { return UserPrefs.WcfPort; }
      }

      /// <summary>
      /// The connect function passed to TestValidateAddress; virtual so a test can substitute it.
      /// </summary>
      public virtual CoreUtilities.TestAddressDelegate TestAddressFuntion
      {
         get { return CoreUtilities.TestConnectHost; }
      }

      // Overridable for unit testing. Don't depend on BaseDataModel in unit tests.
      public virtual ObservableCollection<AddressViewModel> AddressesCollection { get { return BaseDataModel.ControllerAddresses; } }

      /// <summary>
      /// Joins addresses with single spaces and lowercases them invariantly, e.g. "Ctrl1" and
      /// "CTRL2" give "ctrl1 ctrl2"; null when the list is empty.
      /// </summary>
      public virtual string AddressesCollectionToString
        {
            get
            {
                if (AddressesCollection == null || AddressesCollection.Count == 0)
                {
                    return null;
                }

                var stringBuilder = new StringBuilder();

                for (int i = 0; i < AddressesCollection.Count; i++)
                {
                    stringBuilder.Append(AddressesCollection[i].Address);
                    if (i != AddressesCollection.Count - 1)
                    {
                        stringBuilder.Append(' ');
                    }
                }

                return stringBuilder.ToString().ToLower(CultureInfo.InvariantCulture);
            }
        }

      

      public AddressViewModel CurrentServerAddr { get; private set; }

        public bool AllowAdd
        {
            get { return _allowAdd; }
            set { OnPropertyChanged(ref _allowAdd, value, () => AllowAdd); }
        }

        public bool Adding
        {
            get { return _adding; }
            set { OnPropertyChanged(ref _adding, value, () => Adding); }
        }

        public bool Editing
        {
            get { return _editing; }
            set { OnPropertyChanged(ref _editing, value, () => Editing); }
        }

        public SimpleParameterCommand AddCommand { get; set; }
        public SimpleParameterCommand DeleteCommand { get; set; }
        public SimpleParameterCommand EditCommand { get; set; }
        public SimpleParameterCommand SaveCommand { get; set; }
        public SimpleParameterCommand TestCommand { get; set; }

        protected internal virtual void UpdateNextButtonState()
        {
            // Next requires at least one address and no edit in progress.
            NextButtonEnabled = AddressesCollection.Count > 0 && Editing == false;
        }

        /// <summary>
        /// For unit testing.
        /// </summary>
        protected internal virtual bool ValidateAddress(string address)
        {
            // Whitespace-only input such as "   " trims to empty and is rejected.
            if (string.IsNullOrEmpty(address))
            {
               return false;
            }

            address = address.Trim();
            return !string.IsNullOrEmpty(address);
        }

        /// <summary>
        /// Always reports no changes.
        /// </summary>
        public override bool GetPageState()
        {
            // No changes made to this page.
            return false;
        }

        public override Result PageActivate(WizardOperation action)
        {
            return base.PageActivate(action);
        }

        public override Result PageValidate(WizardOperation action)
        {
            return base.PageValidate(action);
        }

        /// <summary>
        ///  Dispose resouce.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose resource.
        /// </summary>
        /// <param name="disposing">if disposing is true, dispose managed resources too.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only records disposal, so repeated calls do nothing further.
            if (!_disposed)
            {
                _disposed = true;

            }
        }


    }
}

using System.ComponentModel;
using System.Windows.Input;
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using WizardResources = Obrotro.MetaInstaller.WizardFramework.Properties.Resources;

namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// A page of the wizard. The main window shows a page when it is <see cref="Enabled"/> and its
    /// <see cref="GetPageState"/> is true; it asks the page to validate before leaving it and to activate
    /// when it becomes the current page.
    /// </summary>
    public class WizardPage : BaseViewModel
    {
        /// <summary>
        /// Only the identity of this object matters; it is the key of the focus-lost handlers in
        /// _eventHandlers.
        /// </summary>
        private static readonly object MainWindowsLostKeyboardFocusKey = new object();

        // Handlers are kept in a list rather than a field-like event: KeyboardFocusChangedEventHandler comes from
        // PresentationCore, which a field must not name: Mono, which runs the tests, cannot load a class with such a field.
        private readonly EventHandlerList _eventHandlers = new EventHandlerList();
        /// <summary>
        /// The page moves the wizard only through this view model (JumpToNextPage, JumpToPage).
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly object _dataModel;

        private string _pageTitle;
        private string _navigationTitle;
        private string _nextText;
        private string _closeText;
        private bool _enabled;
        private bool _nextButtonEnabled;
        private bool _backButtonEnabled;
        private bool _cancelButtonEnabled;
        private bool _closeButtonEnabled;
        private bool _nextVisible;
        private bool _backVisible;
        private bool _cancelVisible;
        private bool _isCompletedPage;

        public WizardPage(MainWindowViewModel mainWindowViewModel, object dataModel)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _dataModel = dataModel;

            // The Close button starts disabled and IsCompletedPage starts false, so Close does
            // nothing on a page until the page enables it.
            _enabled = true;
            _nextButtonEnabled = true;
            _backButtonEnabled = true;
            _cancelButtonEnabled = true;
            _nextVisible = true;
            _backVisible = true;
            _cancelVisible = true;
            // PageTitle and NavigationTitle start null, so the page is left out of the navigation
            // titles until NavigationTitle is set.
            _nextText = WizardResources.DefaultNext;
            _closeText = WizardResources.DefaultFinish;
        }

        /// <summary>
        /// Gets the data model shared by the pages of the wizard.
        /// </summary>
        public object DataModel
        {
            get { return _dataModel; }
        }

        public string PageTitle
        {
            get { return _pageTitle; }
            set { OnPropertyChanged(ref _pageTitle, value, () => PageTitle); }
        }

        public string NavigationTitle
        {
            get { return _navigationTitle; }
            set { OnPropertyChanged(ref _navigationTitle, value, () => NavigationTitle); }
        }

        /// <summary>
        /// Gets or sets the text of the Next button.
        /// </summary>
        public string NextText
        {
            get { return _nextText; }
            set { OnPropertyChanged(ref _nextText, value, () => NextText); }
        }

        /// <summary>
        /// Gets or sets the text of the Close (Finish) button.
        /// </summary>
        public string CloseText
        {
            get { return _closeText; }
            set { OnPropertyChanged(ref _closeText, value, () => CloseText); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the page takes part in the wizard.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { OnPropertyChanged(ref _enabled, value, () => Enabled); }
        }

        public bool NextButtonEnabled
        {
            get { return _nextButtonEnabled; }
            set { OnPropertyChanged(ref _nextButtonEnabled, value, () => NextButtonEnabled); }
        }

        public bool BackButtonEnabled
        {
            get { return _backButtonEnabled; }
            set { OnPropertyChanged(ref _backButtonEnabled, value, () => BackButtonEnabled); }
        }

        public bool CancelButtonEnabled
        {
            get { return _cancelButtonEnabled; }
            set { OnPropertyChanged(ref _cancelButtonEnabled, value, () => CancelButtonEnabled); }
        }

        public bool CloseButtonEnabled
        {
            get { return _closeButtonEnabled; }
            set { OnPropertyChanged(ref _closeButtonEnabled, value, () => CloseButtonEnabled); }
        }

        public bool NextVisible
        {
            get { return _nextVisible; }
            set { OnPropertyChanged(ref _nextVisible, value, () => NextVisible); }
        }

        public bool BackVisible
        {
            get { return _backVisible; }
            set { OnPropertyChanged(ref _backVisible, value, () => BackVisible); }
        }

        public bool CancelVisible
        {
            get { return _cancelVisible; }
            set { OnPropertyChanged(ref _cancelVisible, value, () => CancelVisible); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user has gone past this page with Next.
        /// </summary>
        public bool IsCompletedPage
        {
            get { return _isCompletedPage; }
            set { OnPropertyChanged(ref _isCompletedPage, value, () => IsCompletedPage); }
        }

        /// <summary>
        /// Gets a value indicating whether the page is being left through <see cref="JumpToNextPage"/>
        /// (its <see cref="PageValidate"/> is then called without a user action).
        /// </summary>
        public bool JumpingToNextPage { get; internal set; }

        /// <summary>
        /// Raised when the main window loses the keyboard focus while this page is shown.
        /// </summary>
        public event KeyboardFocusChangedEventHandler OnMainWindowsLostKeyboardFocus
        {
            // Handlers added under the same key are combined into one delegate. Removing a handler
            // that was never added changes nothing.
            add { _eventHandlers.AddHandler(MainWindowsLostKeyboardFocusKey, value); }
            remove { _eventHandlers.RemoveHandler(MainWindowsLostKeyboardFocusKey, value); }
        }

        /// <summary>
        /// Moves the wizard on to the next shown page, as Next would, without a user action.
        /// </summary>
        public void JumpToNextPage()
        {
            // The call is ignored and logged unless this page is the current one.
            _mainWindowViewModel.JumpToNextPage(this);
        }

        /// <summary>
        /// Moves the wizard straight to the page with the given title.
        /// </summary>
        public void JumpToPage(string pageTitle)
        {
            // Unlike JumpToNextPage, this works from any page, and this page's PageValidate is not
            // called.
            _mainWindowViewModel.JumpToPage(this, pageTitle);
        }

        /// <summary>
        /// Returns whether the page is to be shown; by default, whether it is enabled.
        /// </summary>
        public virtual bool GetPageState()
        {
            // The wizard also requires Enabled, so returning true never shows a disabled page.
            // Work done here runs only when the wizard moves, never while titles are rebuilt.
            return Enabled;
        }

        /// <summary>
        /// Called when the page becomes the current page.
        /// </summary>
        public virtual Result PageActivate(WizardOperation action)
        {
            // A result other than success is only logged; the page stays current.
            return Result.Success;
        }

        /// <summary>
        /// Called before the wizard leaves the page; any result other than success keeps the user on it.
        /// </summary>
        public virtual Result PageValidate(WizardOperation action)
        {
            // This is also called with Finish by Close and with Cancel by Cancel; on Cancel its
            // result is ignored.
            return Result.Success;
        }

        /// <summary>
        /// Called when the user cancels the wizard; returning false keeps the wizard open.
        /// </summary>
        public virtual bool WizardCanceled()
        {
            // This is called on every page in order, including pages never shown. The first false
            // stops the remaining pages from being asked.
            return true;
        }

        /// <summary>
        /// Called once on a worker thread after the wizard is built, for work that should not run on the UI thread.
        /// </summary>
        public virtual void BackgroundThread()
        {
        }

        internal void RaiseMainWindowsLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The indexer gives null when no handler has been added.
            var handler = (KeyboardFocusChangedEventHandler)_eventHandlers[MainWindowsLostKeyboardFocusKey];
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using WizardResources = Obrotro.MetaInstaller.WizardFramework.Properties.Resources;

namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// View model of the wizard window: builds the pages of a product, keeps the current page and moves
    /// between the shown pages with Next, Back, Cancel and Close.
    /// </summary>
    public abstract class MainWindowViewModel : BaseViewModel, IDisposable
    {
        // System.Windows.Visibility.Hidden: the wizard begins hidden, in its pre-wizard state.
        private const int HiddenVisibility = 1;

        private readonly IUnityContainer _container;
        private readonly string _shortApplicationNameWithVersion;
        private readonly List<WizardPage> _pages = new List<WizardPage>();
        /// <summary>
        /// The wrapper is a live view over _pages, not a copy, so Pages shows whatever Initialize
        /// later puts in the list without being replaced.
        /// </summary>
        private readonly ReadOnlyCollection<WizardPage> _readOnlyPages;
        private readonly ObservableCollection<string> _navigationTitles = new ObservableCollection<string>();
        private readonly ReadOnlyObservableCollection<string> _readOnlyNavigationTitles;
        private readonly ICommand _nextCommand;
        private readonly ICommand _backCommand;
        private readonly ICommand _closeCommand;

        /// <summary>
        /// Not readonly, because the CancelCommand setter can swap in another command.
        /// </summary>
        private ICommand _cancelCommand;
        private WizardPage _currentPage;

        // Holds a System.Windows.Visibility. It is kept as an int because Visibility comes from PresentationCore,
        // which a field must not name: Mono, which runs the tests, cannot load a class with such a field.
        private int _visibility = HiddenVisibility;
        private bool _disposed;

        protected MainWindowViewModel(IUnityContainer container, string shortApplicationNameWithVersion)
        {
            _container = container;
            _shortApplicationNameWithVersion = shortApplicationNameWithVersion;
            _readOnlyPages = new ReadOnlyCollection<WizardPage>(_pages);
            _readOnlyNavigationTitles = new ReadOnlyObservableCollection<string>(_navigationTitles);

            // The command parameter is ignored. These commands call the private methods, so the
            // button flags are checked there and not through CanExecute.
            _nextCommand = new SimpleParameterCommand(o => MoveNext());
            _backCommand = new SimpleParameterCommand(o => MoveBack());
            _closeCommand = new SimpleParameterCommand(o => Close());
            _cancelCommand = new SimpleParameterCommand(o => Cancel());
        }

        /// <summary>
        /// Gets the pages of the wizard in their order. The collection is filled by <see cref="Initialize"/>
        /// from <see cref="CreatePages"/>; it can be handed to a page while the pages are being created.
        /// </summary>
        public ReadOnlyCollection<WizardPage> Pages
        {
            get { return _readOnlyPages; }
        }

        /// <summary>
        /// Gets the navigation titles of the enabled pages, in their order (updated whenever the wizard moves).
        /// </summary>
        public ReadOnlyObservableCollection<string> NavigationTitles
        {
            get { return _readOnlyNavigationTitles; }
        }

        /// <summary>
        /// Gets the title of the wizard window.
        /// </summary>
        public string ApplicationTitle
        {
            get { return _shortApplicationNameWithVersion; }
        }

        public IUnityContainer Container
        {
            get { return _container; }
        }

        public WizardPage CurrentPage
        {
            get { return _currentPage; }
            set { OnPropertyChanged(ref _currentPage, value, () => CurrentPage); }
        }

        /// <summary>
        /// Gets or sets the visibility of the wizard window.
        /// </summary>
        public Visibility Visible
        {
            get
            {
                return (Visibility)_visibility;
            }

            set
            {
                if (_visibility != (int)value)
                {
                    _visibility = (int)value;
                    OnPropertyChanged(() => Visible);
                }
            }
        }

        /// <summary>
        /// Gets or sets what ends the program with the result of the wizard.
        /// </summary>
        public Action<InstallResult> ExitAction { get; set; }

        public ICommand NextCommand
        {
            get { return _nextCommand; }
        }

        public ICommand BackCommand
        {
            get { return _backCommand; }
        }

        /// <summary>
        /// Gets the command of the Close (Finish) button.
        /// </summary>
        public ICommand CloseCommand
        {
            get { return _closeCommand; }
        }

        /// <summary>
        /// Gets or sets the command of the Cancel button; by default it asks the user and cancels the wizard.
        /// </summary>
        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set { OnPropertyChanged(ref _cancelCommand, value, () => CancelCommand); }
        }

        /// <summary>
        /// Creates the pages of the wizard, in their order.
        /// </summary>
        protected abstract IEnumerable<WizardPage> CreatePages();

        /// <summary>
        /// Builds the pages and starts their background work on a worker thread. The wizard shows no page until
        /// <see cref="RefreshPage"/> activates one (a derived wizard may first choose <see cref="CurrentPage"/>).
        /// </summary>
        public virtual void Initialize()
        {
            // A default exit is filled in only when none was set before Initialize, so an action
            // set earlier is kept.
            if (ExitAction == null)
            {
                ExitAction = CoreUtilities.ExitAction;
            }

            // Clearing first makes a second Initialize replace the pages instead of appending to
            // them.
            _pages.Clear();
            // CreatePages is enumerated only once. Null entries are dropped, so a derived wizard
            // can yield null for a page it leaves out.
            _pages.AddRange(CreatePages().Where(page => page != null));
            // With no current page, RefreshPage starts from the first shown page unless a derived
            // wizard sets CurrentPage before calling it.
            CurrentPage = null;

            UpdateNavigationTitles();
            // ToArray gives the worker thread its own snapshot, so a later Clear of _pages cannot
            // break its loop.
            StartBackgroundThread(_pages.ToArray());
        }

        /// <summary>
        /// Activates the current page (the first shown page when there is none yet).
        /// </summary>
        public void RefreshPage()
        {
            // When no page is shown, nothing is activated and only the titles are rebuilt.
            WizardPage page = CurrentPage ?? _pages.FirstOrDefault(IsShown);
            if (page == null)
            {
                UpdateNavigationTitles();
                return;
            }

            Activate(page, WizardOperation.Next);
        }

        /// <summary>
        /// Passes the loss of the keyboard focus by the wizard window on to the current page.
        /// </summary>
        public void MainWindowLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            WizardPage page = CurrentPage;
            if (page != null)
            {
                page.RaiseMainWindowsLostKeyboardFocus(sender, e);
            }
        }

        /// <summary>
        /// Leaves the wizard for the state before it (the launcher); Back on the first shown page calls it.
        /// </summary>
        protected virtual void GoToPreWizardState()
        {
        }

        /// <summary>
        /// Puts the wizard in its pre-wizard state (the product's launcher): the start does so when nothing was preselected.
        /// </summary>
        public void ShowPreWizardState()
        {
            GoToPreWizardState();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                foreach (IDisposable page in _pages.OfType<IDisposable>())
                {
                    page.Dispose();
                }
            }

            _disposed = true;
        }

        internal void JumpToNextPage(WizardPage page)
        {
            // Only the current page may jump. A call from a page the user has already left is
            // logged and ignored.
            if (!ReferenceEquals(page, CurrentPage))
            {
                Log.TraceErr("Wizard: page {0} asked to jump on but is not the current page.", page.GetType().Name);
                return;
            }

            // The flag is reset in finally, so it does not stay set when validation throws.
            page.JumpingToNextPage = true;
            try
            {
                // Navigate skips the NextButtonEnabled check that MoveNext makes, so a jump works
                // even while Next is disabled.
                Navigate(WizardOperation.Next);
            }
            finally
            {
                page.JumpingToNextPage = false;
            }
        }

        internal void JumpToPage(WizardPage page, string pageTitle)
        {
            // The first ordinal title match wins. The current page is not validated, and the
            // target is activated even when it is not shown.
            WizardPage target = _pages.FirstOrDefault(p => string.Equals(p.PageTitle, pageTitle, StringComparison.Ordinal));
            if (target == null)
            {
                Log.TraceErr("Wizard: page {0} asked to jump to page '{1}', which the wizard does not have.", page.GetType().Name, pageTitle);
                return;
            }

            Activate(target, WizardOperation.Next);
        }

        private static bool IsShown(WizardPage page)
        {
            // The default GetPageState returns Enabled, so by default this is Enabled alone.
            return page.Enabled && page.GetPageState();
        }

        private void MoveNext()
        {
            if (CurrentPage != null && CurrentPage.NextButtonEnabled)
            {
                Navigate(WizardOperation.Next);
            }
        }

        private void MoveBack()
        {
            if (CurrentPage != null && CurrentPage.BackButtonEnabled)
            {
                Navigate(WizardOperation.Back);
            }
        }

        private void Navigate(WizardOperation operation)
        {
            WizardPage page = CurrentPage;
            if (page == null)
            {
                return;
            }

            // PageValidate may itself jump. Going on afterwards would move a second time from the
            // old page's index.
            Result result = page.PageValidate(operation);
            if (!ReferenceEquals(page, CurrentPage))
            {
                // The page moved the wizard itself while validating.
                return;
            }

            if (result != Result.Success)
            {
                Log.TraceMsg("Wizard: page {0} returned {1} for {2}; staying on the page.", page.GetType().Name, result, operation);
                // The titles are rebuilt because validation may have enabled or disabled pages.
                UpdateNavigationTitles();
                return;
            }

            // If the current page is not in _pages, IndexOf gives -1. Back then finds nothing and
            // leaves for the pre-wizard state, and Next searches from the first page.
            int index = _pages.IndexOf(page);
            if (operation == WizardOperation.Back)
            {
                WizardPage previous = null;
                // This walks back to the nearest shown page. For example, from page 3 with page 2
                // hidden, it lands on page 1.
                for (int i = index - 1; i >= 0 && previous == null; i--)
                {
                    if (IsShown(_pages[i]))
                    {
                        previous = _pages[i];
                    }
                }

                // There is no earlier shown page, so the current page stays as it is and the
                // wizard leaves for its launcher.
                if (previous == null)
                {
                    GoToPreWizardState();
                    return;
                }

                // The page returned to counts as not completed again.
                previous.IsCompletedPage = false;
                Activate(previous, operation);
                return;
            }

            // The page is marked completed before the search, so it stays completed when it is the
            // last one and the wizard exits.
            page.IsCompletedPage = true;
            // GetPageState is asked only of the following pages in order, up to the first shown
            // one. Pages after it are not asked.
            WizardPage next = _pages.Skip(index + 1).FirstOrDefault(IsShown);
            if (next == null)
            {
                // Next on the last shown page ends the wizard with the same result as Close.
                Exit(InstallationEnvironment.DeploymentCode);
                return;
            }

            Activate(next, operation);
        }

        private void Activate(WizardPage page, WizardOperation operation)
        {
            // CurrentPage is set before PageActivate, so the page is already current during
            // activation and may call JumpToNextPage.
            CurrentPage = page;
            Result result = page.PageActivate(operation);
            // A nested Activate has already rebuilt the titles for the new page.
            if (!ReferenceEquals(page, CurrentPage))
            {
                // The page moved the wizard on while it was being activated.
                return;
            }

            // A failed activation still leaves the page current; there is nowhere to go back to.
            if (result != Result.Success)
            {
                Log.TraceMsg("Wizard: page {0} returned {1} when activated; staying on the page.", page.GetType().Name, result);
            }

            UpdateNavigationTitles();
        }

        private void Close()
        {
            WizardPage page = CurrentPage;
            // With no current page, Close exits straight away.
            if (page != null)
            {
                if (!page.CloseButtonEnabled)
                {
                    return;
                }

                // Close validates with Finish but does not mark the page completed.
                Result result = page.PageValidate(WizardOperation.Finish);
                if (result != Result.Success)
                {
                    Log.TraceMsg("Wizard: page {0} returned {1} on close; staying on the page.", page.GetType().Name, result);
                    return;
                }
            }

            Exit(InstallationEnvironment.DeploymentCode);
        }

        private void Cancel()
        {
            WizardPage page = CurrentPage;
            // Cancel still asks the user when no page is current.
            if (page != null && !page.CancelButtonEnabled)
            {
                return;
            }

            // Both services are resolved only when Cancel runs, so they must be registered in the
            // container by then.
            var dialogHost = _container.Resolve<IDialogHost>();
            var messageDialog = _container.Resolve<IMessageDialog>();
            if (!messageDialog.ShowQuestion(dialogHost, new SimpleMessage(new SimpleMessageViewModel(WizardResources.CancelDialogText))))
            {
                return;
            }

            if (page != null)
            {
                // The result is ignored: only WizardCanceled can keep the wizard open.
                page.PageValidate(WizardOperation.Cancel);
            }

            // Every page is asked in order, hidden ones too. The first false stops the loop, and
            // earlier pages have already been told of the cancel.
            foreach (WizardPage wizardPage in _pages)
            {
                if (!wizardPage.WizardCanceled())
                {
                    Log.TraceMsg("Wizard: page {0} did not allow the wizard to be cancelled.", wizardPage.GetType().Name);
                    return;
                }
            }

            Log.TraceMsg("Wizard: cancelled by the user.");
            Exit(InstallResult.UserCancelled);
        }

        private void Exit(InstallResult result)
        {
            // With no ExitAction, Exit does nothing and the wizard stays open.
            Action<InstallResult> exitAction = ExitAction;
            if (exitAction != null)
            {
                exitAction(result);
            }
        }

        // Lists the enabled pages. GetPageState is not asked here: some pages do work or change their state in it,
        // so it is only called when the wizard moves.
        private void UpdateNavigationTitles()
        {
            _navigationTitles.Clear();
            foreach (WizardPage page in _pages)
            {
                // The current page is listed even when disabled. Pages with a null or empty
                // NavigationTitle are never listed.
                if ((ReferenceEquals(page, CurrentPage) || page.Enabled) && !string.IsNullOrEmpty(page.NavigationTitle))
                {
                    _navigationTitles.Add(page.NavigationTitle);
                }
            }
        }

        /// <summary>
        /// All pages run one after another on a single thread. An exception from one page is logged
        /// and the next page still runs. As a background thread, it does not keep the process
        /// alive, and Initialize does not wait for it.
        /// </summary>
        private static void StartBackgroundThread(WizardPage[] pages)
        {
            var thread = new Thread(() =>
            {
                foreach (WizardPage page in pages)
                {
                    try
                    {
                        page.BackgroundThread();
                    }
                    catch (Exception ex)
                    {
                        Log.TraceException(ex);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Name = "Wizard background";
            thread.Start();
        }
    }
}

namespace Obrotro.MetaInstaller.UI.Views
{
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;

    using Obrotro.Console.CommonControls;
    using Obrotro.MetaInstaller.WizardFramework;

    /// <summary>
    /// The wizard window: shows the current page of its <see cref="MainWindowViewModel"/> (through the views'
    /// data templates), the navigation titles and the Back, Next, Close and Cancel buttons.
    /// </summary>
    public partial class MetaInstallerWindow : Window
    {
        /// <summary>
        /// The templates are registered before InitializeComponent so they exist when the content
        /// is first built.
        /// </summary>
        public MetaInstallerWindow()
        {
            // Pages are shown through the data templates of their [DataTemplated] views.
            AutoDataTemplateResourceDictionary.LoadAutoDataTemplates(typeof(MetaInstallerWindow).Assembly);

            InitializeComponent();

            // Dragging starts from any left click that the content does not handle itself.
            MouseLeftButtonDown += (sender, args) => DragMove();
            PreviewKeyDown += OnPreviewKeyDown;
            CancelButton.LostKeyboardFocus += CancelButtonOnLostKeyboardFocus;

            // The titles are rebuilt on every move; select the current page's title again each time.
            ((INotifyCollectionChanged)NavigationList.Items).CollectionChanged += (sender, args) =>
            {
                BindingExpression selection = NavigationList.GetBindingExpression(Selector.SelectedItemProperty);
                if (selection != null)
                {
                    selection.UpdateTarget();
                }
            };
        }

        private MainWindowViewModel ViewModel
        {
            get { return DataContext as MainWindowViewModel; }
        }

        /// <summary>
        /// When the focus leaves the last button of the window, the current page takes it back (see
        /// <see cref="WizardPage.OnMainWindowsLostKeyboardFocus"/>).
        /// </summary>
        private void CancelButtonOnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When focus moves to another button of the window it stays there; only leaving the
            // buttons hands focus to the page.
            if (ViewModel != null && !(e.NewFocus is ButtonBase))
            {
                ViewModel.MainWindowLostKeyboardFocus(sender, e);
            }
        }

        /// <summary>
        /// Alt+F4 leaves the wizard the way its buttons do: Close where the page allows closing, otherwise Cancel
        /// (which asks first).
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // WPF reports Alt+F4 as Key.System with SystemKey F4.
            if (e.Key != Key.System || e.SystemKey != Key.F4 || ViewModel == null)
            {
                return;
            }

            // Marked handled even when no command can run, so Alt+F4 then leaves the window open.
            e.Handled = true;

            WizardPage page = ViewModel.CurrentPage;
            ICommand command = page != null && page.CloseButtonEnabled ? ViewModel.CloseCommand : ViewModel.CancelCommand;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}

/*
 * Code-behind for the optional-component page used by two option page view models; it handles
 * keyboard focus and screen-reader names. Once loaded, it subscribes to the view model's
 * page-activate and lost-focus events and to each option's selection-change event. Focus goes to
 * the select-all box when it is shown, otherwise to the first list item found. On a selection
 * change it rebuilds that item's automation name and refocuses either select-all or the item so
 * the new text is read. Two command handlers open the focused option's more-info panel.
 */
using Obrotro.Console.CommonControls;
using Obrotro.Console.Common;
using Obrotro.MetaInstaller.UI.Common.Controls;
using Obrotro.MetaInstaller.UI.Common.Converters;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Automation;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    /// <summary>
    /// Interaction logic for OptionalComponentPage.xaml
    /// </summary>
    [DataTemplated(typeof(Pages.Vda.ViewModels.SPAOptionalComponentPageViewModel))]
    [DataTemplated(typeof(Pages.Vda.ViewModels.VdaOptionalComponentPageViewModel))]
    public partial class OptionalComponentPageView
    {
        public OptionalComponentPageView()
        {
            this.InitializeComponent();
            // Subscriptions happen in OnLoaded, which reads DataContext; if it is not an
            // OptionalComponentPageViewModel, no handlers are attached.
            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// Sets args.Handled to true only when focus was actually placed; args is null on page
        /// activation, so no event is marked there.
        /// </summary>
        private void SetFocusOnFirstVisibleControl(KeyboardFocusChangedEventArgs args)
        {
            OptionalComponentPageViewModel viewModel = this.DataContext as OptionalComponentPageViewModel;
            bool focusSet = false;

            if (viewModel != null)
            {
                if (viewModel.ShowSelectAll)
                {
                    SelectAllCheckBox.Focus();
                    focusSet = true;
                }
                else
                {
                    // FindVisualChild may return null when no item container exists yet; an
                    // unfocusable item is also skipped, leaving focus where it was.
                    ListBoxItem firstVisibleOption = AvailableOptionsListBox.FindVisualChild<ListBoxItem>();

                    if (firstVisibleOption != null
                        && firstVisibleOption.Focusable)
                    {
                        firstVisibleOption.Focus();
                        focusSet = true;
                    }
                }
            }

            if (args != null)
            {
                args.Handled = focusSet;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            OptionalComponentPageViewModel vm = this.DataContext as OptionalComponentPageViewModel;

            if (vm == null)
            {
                return;
            }

            vm.OnPageActivate += OnPageActivate;

            vm.OnMainWindowsLostKeyboardFocus +=
                (o, args) =>
                {
                    SetFocusOnFirstVisibleControl(args);
                };

            // Only options already in ListOfOptions at load time get the selection handler.
            vm.ListOfOptions.ForEach(x => x.IsSelectedChangedEvent += OnOptionalComponentSelectionChanged);
        }

        private void OnOptionalComponentSelectionChanged(object sender)
        {
            OptionalComponentPageViewModel viewModel = this.DataContext as OptionalComponentPageViewModel;
            OptionViewModel changedOption = sender as OptionViewModel;

            if (viewModel == null
                || changedOption == null)
            {
                return;
            }

            // ContainerFromItem yields null when no container exists for the option, and the
            // method then stops without updating any automation name.
            ListBoxItem item =
                AvailableOptionsListBox.ItemContainerGenerator?.ContainerFromItem(changedOption) as ListBoxItem;

            if (item == null)
            {
                return;
            }

            // Update automation information to reflect current state.
            string selected = changedOption.IsSelected ? PageStrings.OptionalComponentPage_Component_Selected : PageStrings.OptionalComponentPage_Component_NotSelected;

            // With title T, state text S, shortcut K, description D and help text H, this produces
            // "T S K D H" before GetCleanText runs.
            var automationInfo = string.Format(
                CultureInfo.CurrentCulture,
                @"{0} {1} {2} {3} {4}",
                changedOption.Title,
                selected,
                changedOption.KeyboardShortcutAutomationName,
                changedOption.Description,
                PageStrings.OptionalComponentPage_MoreInfoHelp_AutomationText);

            AutomationProperties.SetName(item, ScreenReaderTextConverter.GetCleanText(automationInfo));
            item.InvalidateVisual();

            // An indeterminate (null) IsChecked counts as unchecked.
            bool selectAllCheckedState = SelectAllCheckBox.IsChecked.HasValue && SelectAllCheckBox.IsChecked.Value;
            // Select-all keeps focus only when it already has it and AnyAndAll reports that the
            // options match its checked state; otherwise the changed item is focused.
            bool checkedStatesSame = 
                viewModel
                    .ListOfOptions
                    .AnyAndAll(x => x.IsSelected == selectAllCheckedState);

            // Focus SelectAll if it has focus, to refresh its automation text
            if (SelectAllCheckBox.IsFocused
                && checkedStatesSame)
            {
                SelectAllCheckBox.InvalidateVisual();
                SelectAllCheckBox.Focus();
            }
            else
            {
                // Re-focus listbox item to force automation text re-read.
                if (!item.IsFocused)
                {
                    item.Focus();
                }
            }
        }

        private void OnPageActivate()
        {         
            SetFocusOnFirstVisibleControl(null);
        }

        /// <summary>
        /// Goes from the clicked content element to its parent's DataContext; the direct casts
        /// throw instead of skipping if the element tree differs.
        /// </summary>
        private void MoreInfoClick(object sender, RoutedEventArgs e)
        {
            OptionViewModel viewModel = (OptionViewModel)((FrameworkElement)((FrameworkContentElement)sender).Parent).DataContext;
            viewModel.MoreInfoVisible = true;
        }

        /// <summary>
        /// The handler and the CanExecute check below use the same lookup: the DataContext of the
        /// first ObrotroCheckBox inside the focused ListBoxItem.
        /// </summary>
        private void ShowCurrentToolTipCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            IInputElement focusedElement = Keyboard.FocusedElement;
            if (focusedElement is ListBoxItem)
            {
                OptionViewModel viewModel = (focusedElement as ListBoxItem).FindVisualChild<ObrotroCheckBox>()?.DataContext as OptionViewModel;
                if (viewModel != null)
                {
                    viewModel.MoreInfoVisible = true;
                }
            }
        }

        /// <summary>
        /// CanExecute is only ever set to true here, so it keeps its default when no
        /// OptionViewModel is found.
        /// </summary>
        private void ShowCurrentToolTipCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IInputElement focusedElement = Keyboard.FocusedElement;
            if (focusedElement is ListBoxItem)
            {
                OptionViewModel viewModel = (focusedElement as ListBoxItem).FindVisualChild<ObrotroCheckBox>()?.DataContext as OptionViewModel;
                if (viewModel != null)
                {
                    e.CanExecute = true;
                }
            }
        }
    }
}

/*
 * Code-behind for the component selection page, bound to a ComponentPageViewModel. Once loaded, it
 * subscribes to the view model's page-activation and lost-keyboard-focus events and to each
 * component group's selection-changed event. On activation or lost focus, it moves keyboard focus
 * to the first visible control, in the order change button, select-all box, then the first group's
 * checkbox. On each selection change, it rebuilds the screen-reader name of that group's list item
 * and decides whether focus stays on select-all or moves to the item. It also caps the path text
 * width as its grid resizes.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Microsoft.Practices.Unity;

    using Obrotro.Console.Common;
    using Obrotro.Console.CommonControls;
    using Obrotro.MetaInstaller.UI.Common.Controls;
    using Obrotro.MetaInstaller.UI.Common.Converters;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;

    [DataTemplated(typeof(ComponentPageViewModel))]
    public partial class ComponentPageView
    {
        /// <summary>
        /// Wiring that needs the view model is deferred to Loaded, because DataContext is read
        /// there rather than here.
        /// </summary>
        public ComponentPageView()
        {
            this.InitializeComponent();
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// Success is reported only through args.Handled, which is set only when a non-null args is
        /// passed.
        /// </summary>
        private void SetFocusOnFirstControl(KeyboardFocusChangedEventArgs args)
        {
            bool focusSet = true;

            if (this.ChangeButton.Visibility == Visibility.Visible)
            {
                this.ChangeButton.Focus();
            }
            else if (this.ComponentPage_SelectAll.Visibility == Visibility.Visible)
            {
                this.ComponentPage_SelectAll.Focus();
            }
            else if (this.DataContext is ComponentPageViewModel viewModel && viewModel.AvailableComponentGroups.Any())
            {
                // The checkbox is searched for inside the first group's generated ListBoxItem.
                // ContainerFromItem yields null when no container has been generated yet, which
                // leaves focusSet false.
                focusSet = false;
                ComponentGroupViewModel component = viewModel.AvailableComponentGroups.FirstOrDefault();
                if (component != null)
                {
                    var container = this.AvailableComponentGroupsListBox.ItemContainerGenerator.ContainerFromItem(component);
                    ObrotroCheckBox checkbox = container?.FindVisualChild<ObrotroCheckBox>();
                    if (checkbox != null)
                    {
                        checkbox.Focus();
                        focusSet = true;
                    }
                }
            }
            else
            {
                focusSet = false;
            }

            if (args != null)
            {
                args.Handled = focusSet;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (!(this.DataContext is ComponentPageViewModel viewModel))
            {
                return;
            }

            viewModel.OnPageActivate += this.OnPageActivate;

            if (viewModel.AvailableComponentGroups.Any())
            {
                viewModel.AvailableComponentGroups.ForEach(x => x.IsSelectedChangedEvent += this.OnComponentGroupSelectionChanged);
            }

            // When the main window loses keyboard focus, focus goes back to the first control, and
            // the event is marked handled only if that worked.
            viewModel.OnMainWindowsLostKeyboardFocus += (o, args) => this.SetFocusOnFirstControl(args);
        }

        private void OnPageActivate()
        {
            if (this.DataContext is ComponentPageViewModel viewModel)
            {
                // Removing the handler before adding it keeps each group at a single subscription,
                // including groups already wired in OnLoaded.
                viewModel.AvailableComponentGroups.ForEach(x => x.IsSelectedChangedEvent -= this.OnComponentGroupSelectionChanged);
                viewModel.AvailableComponentGroups.ForEach(x => x.IsSelectedChangedEvent += this.OnComponentGroupSelectionChanged);
            }

            // Args is null here because there is no routed event to mark handled.
            this.SetFocusOnFirstControl(null);
        }

        private void OnComponentGroupSelectionChanged(object sender)
        {
            if (!(this.DataContext is ComponentPageViewModel viewModel) || !(sender is ComponentGroupViewModel component))
            {
                return;
            }

            var componentItem = this.AvailableComponentGroupsListBox.ItemContainerGenerator?.ContainerFromItem(component) as ListBoxItem;
            if (componentItem == null)
            {
                return;
            }

            // A selected and enabled item gives Selected, a selected but disabled item gives
            // IsRequiredSelected, and anything else gives NotSelected.
            string componentSelectionMessage = PageStrings.ComponentPage_Component_NotSelected;
            if (component.IsSelected)
            {
                componentSelectionMessage = componentItem.IsEnabled ? PageStrings.ComponentPage_Component_Selected : PageStrings.ComponentPage_Component_IsRequiredSelected;
            }

            string componentLabelForScreenreader;
            // The critical notice replaces the description only for a critical, enabled,
            // unselected group while Installing is set. For example, an unchecked critical group
            // reads its name, the not-selected text, its shortcut, then the critical text.
            if (component.Critical && componentItem.IsEnabled && !component.IsSelected && ComponentPageViewModel.Installing)
            {
                componentLabelForScreenreader = string.Format(CultureInfo.CurrentCulture, "{0} {1} {2} {3}", component.Name, componentSelectionMessage, component.KeyboardShortcutAutomationName, PageStrings.ComponentPage_Critical);
            }
            else
            {
                componentLabelForScreenreader = string.Format(CultureInfo.CurrentCulture, "{0} {1} {2} {3}", component.Name, componentSelectionMessage, component.KeyboardShortcutAutomationName, component.Description);
            }

            AutomationProperties.SetName(componentItem, ScreenReaderTextConverter.GetCleanText(componentLabelForScreenreader));
            componentItem.InvalidateVisual();

            // A null IsChecked counts as unchecked.
            bool selectAllCheckedState = this.ComponentPage_SelectAll.IsChecked.HasValue && this.ComponentPage_SelectAll.IsChecked.Value;
            bool allComponentGroupsAreRequiredSelected = viewModel.AvailableComponentGroups.AnyAndAll(x => x.IsSelected == selectAllCheckedState);

            // If select-all has focus and every group's IsSelected equals its checked state, focus
            // stays on select-all instead of jumping to the changed item.
            if (this.ComponentPage_SelectAll.IsFocused && allComponentGroupsAreRequiredSelected)
            {
                this.ComponentPage_SelectAll.InvalidateVisual();
                this.ComponentPage_SelectAll.Focus();
                return;
            }

            if (!componentItem.IsFocused)
            {
                componentItem.Focus();
            }
        }

        /// <summary>
        /// This is null when DataContext is unset or holds another type.
        /// </summary>
        private ComponentPageViewModel ViewModel
        {
            get
            {
                return this.DataContext as ComponentPageViewModel;
            }
        }

        private void PathSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!(sender is Grid changeTextGrid))
            {
                return;
            }

            // Sums the actual widths of the columns that are not star-sized, then sets MaxWidth to
            // the grid width minus that sum plus pathText's own current width, for example 500 -
            // (120 + 80) + 150 = 450.
            double remainingWidth = 0;
            foreach (ColumnDefinition colDefinition in changeTextGrid.ColumnDefinitions)
            {
                if (colDefinition.Width.GridUnitType != GridUnitType.Star)
                {
                    remainingWidth += colDefinition.ActualWidth;
                }
            }

            this.pathText.MaxWidth = changeTextGrid.ActualWidth - remainingWidth + this.pathText.ActualWidth;
        }
    }
}

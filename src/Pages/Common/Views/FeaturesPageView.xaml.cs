using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Obrotro.Console.Common;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Common.Converters;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    [DataTemplatedAttribute(typeof(Server.ViewModels.ServerFeaturesPageViewModel))]
    [DataTemplatedAttribute(typeof(Vda.ViewModels.VdaFeaturesPageViewModel))]
    [DataTemplatedAttribute(typeof(SR.ViewModels.SRFeaturesPageViewModel))]
    // ReSharper disable RedundantExtendsListEntry
    public partial class FeaturesPageView : UserControl
    // ReSharper restore RedundantExtendsListEntry
    {
        /// <summary>
        /// Handlers are wired on Loaded rather than here because they need the view model, which is
        /// read from DataContext.
        /// </summary>
        public FeaturesPageView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Select All comes first in keyboard order when it is shown. Otherwise the first generated
        /// list item gets focus, and nothing gets focus if no item container exists yet.
        /// </summary>
        private void SetFocusOnFirstVisibleControl()
        {
            var vm = DataContext as FeaturesPageViewModel;
            if (vm == null) return;

            // set focus on first keyboard navigable element
            if (vm.ShowSelectAll)
            {
                SelectAllCheckBox.Focus();
            }
            else
            {
                var focusElement = AvailableFeaturesListBox.FindVisualChild<ListBoxItem>();
                if (focusElement != null)
                    focusElement.Focus();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var vm = DataContext as FeaturesPageViewModel;
            if (vm == null) return;

            SetFocusOnFirstVisibleControl(); // need to focus initially when first page or events mean nothing happens
            vm.OnPageActivate += SetFocusOnFirstVisibleControl; // this is needed to return the focus to first focusable ui when navigating back to the page

            vm.OnMainWindowsLostKeyboardFocus += (o, args) => // whenever focus returns to the page, set the focus on the first keyboard navigation enabled option.
                SetFocusOnFirstVisibleControl();

            // Only options already in ListOfOptions at load are subscribed. Options added later
            // give no announcement and no focus handling.
            vm.ListOfOptions.ForEach(x => x.IsSelectedChangedEvent += OnFeatureSelectionChanged);
        }

        private void OnFeatureSelectionChanged(object sender)
        {
            var viewModel = (DataContext as FeaturesPageViewModel);
            var option = sender as OptionViewModel;
            if (viewModel == null || option == null) return;

            
            // ContainerFromItem returns null for an item whose container isn't generated, such as
            // one virtualized off-screen. No announcement is made then.
            ListBoxItem listElement = AvailableFeaturesListBox.ItemContainerGenerator?.ContainerFromItem(option) as ListBoxItem;
            if(listElement == null) return;

            var selectIndicator = option.IsSelected ? PageStrings.FeaturesPage_Feature_Selected : PageStrings.FeaturesPage_Feature_NotSelected;
            // Screen readers read this as the item's name, e.g. "{name} {selected text} {shortcut}
            // {description}" with single spaces, so the new state is spoken.
            var automationAnnouncment = string.Format(CultureInfo.CurrentCulture,"{0} {1} {2} {3}", option.Name, selectIndicator, option.KeyboardShortcutAutomationName, option.Description);

            AutomationProperties.SetName(listElement, automationAnnouncment.GetCleanText());
            listElement.InvalidateVisual();

            // An indeterminate (null) Select All counts as unchecked.
            bool selectAllCheckedState = SelectAllCheckBox.IsChecked.HasValue && SelectAllCheckBox.IsChecked.Value;
            // have we selected or deselected all - if so we need to set the state of the select/deselect all box after the announcement has been read.
            var allOptionsInState = viewModel.ListOfOptions.AnyAndAll(x => x.IsSelected == selectAllCheckedState);

            // if we have changed a feature so that all features are select/deselected then we need to focus on select All.
            // and announce the new state.
            if (SelectAllCheckBox.IsFocused && allOptionsInState)
            {
                SelectAllCheckBox.InvalidateVisual();
                SelectAllCheckBox.Focus();
            }
            else
            {
                //when we select or deselect a feature we need to retain focus on the same feature.
                if (!listElement.IsFocused)
                    listElement.Focus();
            }
        }

        /// <summary>
        /// This assumes sender is a content element, such as a Hyperlink, whose Parent is a
        /// FrameworkElement bound to an OptionViewModel. Anything else throws on the casts.
        /// </summary>
        private void MoreInfoClick(object sender, RoutedEventArgs e)
        {
            ((OptionViewModel)((FrameworkElement)((FrameworkContentElement)sender).Parent).DataContext).MoreInfoVisible = true;
        }
    }
}

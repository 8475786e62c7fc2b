using Obrotro.Console.Common;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Common.Controls;
using Obrotro.MetaInstaller.UI.Common.Converters;
using Obrotro.MetaInstaller.UI.Common.Utilities;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    /// <summary>
    /// Interaction logic for ProgressPageView.xaml
    /// </summary>
    [DataTemplated(typeof(ProgressPageViewModel))]
    public partial class ProgressPageView
    {
        public ProgressPageView()
        {
            this.InitializeComponent();

            // Checked once at construction: if a screen reader is turned on later, this view never
            // attaches the progress focus handlers.
            if (ScreenReader.Enabled)
            {
                this.DataContextChanged += SetProgressChangedHandlers;
            }

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            ProgressPageViewModel vm = this.DataContext as ProgressPageViewModel;

            if (vm != null)
            {
                vm.OnMainWindowsLostKeyboardFocus +=
                    (o, args) =>
                    {
                        // With a screen reader active or no prerequisites, focus goes to the state
                        // text while Progress is empty and to the progress text after that;
                        // otherwise it goes to the prerequisites expander.
                        if (ApiUtilities.ScreenReaderIsActive || !vm.Prerequisites.Any())
                        {
                            if (string.IsNullOrEmpty(vm.Progress))
                            {
                                InstallationStateTextBlock.Focus();
                            }
                            else 
                            {
                                ProgressTextBlock.Focus();
                            }    
                        }
                        else
                        {
                            ShowPrerequisitesExpander.Focus();
                        }
                        args.Handled = true;
                    };
            }
        }

        /// <summary>
        /// Fires when our DataContext changes. Automation text in our viewmodel and all of its components
        /// must change to reflect the current state of setup, we subscribe to all of the Progress
        /// PropertyChanded events here.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dependencyPropertyChangedEventArgs"></param>
        private void SetProgressChangedHandlers(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var oldValue = dependencyPropertyChangedEventArgs.OldValue;

            // Remove event handlers from old ViewModel
            if (oldValue != null && oldValue is ProgressPageViewModel)
            {
                ProgressPageViewModel oldViewModel = (ProgressPageViewModel)oldValue;

                // Remove old listeners to prevent mem leaks.
                oldViewModel.ComponentGroups.ForEach(x => x.PropertyChanged -= ProgressChanged);
                // Detaches only from items present in the old collections at the time the
                // DataContext changes.
                oldViewModel.Prerequisites.ForEach(x => x.PropertyChanged -= ProgressChanged);
                oldViewModel.PostInstallTasks.ForEach(x => x.PropertyChanged -= ProgressChanged);
            }

            var newValue = dependencyPropertyChangedEventArgs.NewValue;

            // Add event handlers to new ViewModel.
            if (newValue == null || !(newValue is ProgressPageViewModel))
            {
                return;
            }

            ProgressPageViewModel newViewModel = (ProgressPageViewModel)newValue;

            // Item handlers are attached when an install action starts, using the collections as
            // they are at that moment.
            newViewModel.InstallActionStarted += (o, e) =>
            {
                // Update  focus to reflect component install/removal progress
                newViewModel.ComponentGroups.ForEach(x => { x.PropertyChanged -= ProgressChanged; x.PropertyChanged += ProgressChanged; });
                // Removing before adding keeps exactly one ProgressChanged subscription per item
                // even if InstallActionStarted is raised several times.
                newViewModel.Prerequisites.ForEach(x => { x.PropertyChanged -= ProgressChanged; x.PropertyChanged += ProgressChanged; });
                newViewModel.PostInstallTasks.ForEach(x => { x.PropertyChanged -= ProgressChanged; x.PropertyChanged += ProgressChanged; });
            };
        }

        /// <summary>
        /// Fires when Progress PropertiesChanged event is fired, it contains the property name
        /// so we can just change focus if it was about Progress. Focus changes when a step starts
        /// (Installing, Removing, Initializing, Reconfiguring).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the property named "Progress" move focus; the match is exact and
            // case-sensitive.
            if (!e.PropertyName.Equals("Progress"))
            {
                return;
            }

            // Senders that are neither a group nor a component keep NotStarted and so fall through
            // to the default case.
            ProgressState progress = ProgressState.NotStarted;

            var componentGroup = sender as ComponentGroupViewModel;

            if (componentGroup != null)
            {
                progress = componentGroup.Progress;
            }
            else
            {
                var component = sender as ComponentViewModel;

                if (component != null)
                {
                    progress = component.Progress;
                }
            }

            // Focus follows a step only when it starts; completion, failure and other states leave
            // focus alone.
            switch(progress)
            {
                case ProgressState.Installing:
                case ProgressState.Removing:
                case ProgressState.Initializing:
                case ProgressState.Reconfiguring:
                    SetFocus(sender);
                    break;
                default: 
                    break;
            }
        }

        /// <summary>
        /// Changes focus with the given element.
        /// </summary>
        /// <param name="sender"></param>
        private void SetFocus(object sender)
        {
            // Find full component in all currently rendered collections.
            DependencyObject renderedElement = PrerequisitesList.ItemContainerGenerator.ContainerFromItem(sender);

            // Lists are searched in the order prerequisites, component groups, post-install tasks,
            // and the first container found wins.
            if (renderedElement == null)
            {
                renderedElement = ComponentGroupsList.ItemContainerGenerator.ContainerFromItem(sender);
            }

            if (renderedElement == null)
            {
                renderedElement = PostInstallTasksList.ItemContainerGenerator.ContainerFromItem(sender);
            }

            // component isn't inside one of our lists ignore this focus call.
            if (renderedElement == null)
            {
                // Items with no generated container in any of the three lists are ignored.
                return;
            }

            // Get VisibleGroupbox Element and refocus post-install keeping accessability text live.
            if (this.Dispatcher != null)
            {
                // Invoke runs the update on the UI thread and blocks the raising thread until it
                // finishes, so handlers raised off the UI thread still touch controls on their
                // owning thread.
                this.Dispatcher.Invoke(() =>
                {
                    ObrotroGroupBox visibleGroupBox = renderedElement.FindVisualChild<ObrotroGroupBox>();

                    if (visibleGroupBox == null)
                    {
                        return;
                    }

                    // Remember what counter as just finished for accessibility.
                    string componentAutomationText = string.Empty;

                    // Component is tested before group here, the reverse of the order used in
                    // ProgressChanged.
                    var elementAsComponent = sender as ComponentViewModel;

                    if (elementAsComponent != null)
                    {
                        componentAutomationText = elementAsComponent.AutomationTextWithState;
                    }
                    else
                    {
                        var elementAsComponentGroup = sender as ComponentGroupViewModel;

                        if (elementAsComponentGroup != null)
                        {
                            componentAutomationText = elementAsComponentGroup.AutomationTextWithState;
                        }
                    }

                    // Set automation text to reflect most recently complete and new progress steps
                    var viewModel = this.DataContext as ProgressPageViewModel;

                    if (viewModel != null)
                    {
                        // Example: "A Installed", "B Installing" and "40%" give " A Installed B
                        // Installing 40% " before GetCleanText is applied.
                        var automationText = string.Format(
                                                CultureInfo.CurrentCulture,
                                                @" {0} {1} {2} ",
                                                viewModel.LastFinishedAutomationName,
                                                componentAutomationText,
                                                viewModel.Progress);

                        visibleGroupBox.GroupAutomationName = ScreenReaderTextConverter.GetCleanText(automationText);
                    }
                    else
                    {
                        // Without the page view model only the component's own text is announced.
                        visibleGroupBox.GroupAutomationName = ScreenReaderTextConverter.GetCleanText(componentAutomationText);
                    }

                    // Focus, this should force the link to be read again, screenreaders automatically
                    // reread the text as a user tabs through the UI.
                    visibleGroupBox.Focus();
                });
            }
        }
    }
}

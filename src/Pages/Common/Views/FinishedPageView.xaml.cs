using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Common.Utilities;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    [DataTemplatedAttribute(typeof(FinishedPageViewModel))]
    // ReSharper disable RedundantExtendsListEntry
    public partial class FinishedPageView : UserControl
    // ReSharper restore RedundantExtendsListEntry
    {
        public FinishedPageView()
        {
            InitializeComponent();
            // Focus work waits for Loaded because item containers are only generated once the view
            // is in the visual tree; before that ContainerFromItem returns null.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var vm = DataContext as FinishedPageViewModel;
            if (vm == null) return;

            // Runs once for the state at load, then again each time the view model reports page
            // activation or the main window losing keyboard focus.
            UpdateFailedButtonAndSetFocus();
            vm.OnPageActivate += UpdateFailedButtonAndSetFocus;
            vm.OnMainWindowsLostKeyboardFocus += (o, args) => UpdateFailedButtonAndSetFocus();
        }

        /// <summary>
        /// used to redirect the focus when the finish page is loaded so that a View Error Message button is focused initially, this 
        /// makes it easier to find when navigating via a keyboard.
        /// </summary>
        private void UpdateFailedButtonAndSetFocus()
        {
            // Called before the screen reader check so the failed section's keyboard navigation is
            // set even when focus goes to the status text instead.
            Button failedLink = CheckFailuresAndGetFailedLinkButton();

            // if screen reader is active do not move focus away from label, else Narrator does not announce the completion.
            if (ApiUtilities.ScreenReaderIsActive)
            {
                InstallationStateTextBlock.Focus();
                return;
            }

            if (failedLink != null)
            {
                failedLink.Focus();
            }
            else
            {
                var vm = DataContext as FinishedPageViewModel;
                if (vm == null) return;

                // && binds tighter than ||, so this reads as (Complete and successful) or
                // (NotStarted and successful) or partially successful in any state.
                if (vm.State == FinishedState.Complete && vm.Result == InstallResult.InstallSuccessful
                    || vm.State == FinishedState.NotStarted && vm.Result == InstallResult.InstallSuccessful
                    || vm.Result == InstallResult.InstallPartiallySuccessful)
                {
                    // In any other outcome focus is left where it is.
                    RestartMachineCheckBox.Focus();
                }
            }
        }

        /// <summary>
        /// Locates the relevant failed to view link (if any exist for prereq, comp, post install)
        /// and handles setting the control to be one item tap per item.  Also updates the behaviour
        /// after receiving focus to continue moving through the tab order.  This does the job of refgistering
        /// what links are present.
        /// 
        /// This was done in code behind to remove complexity from the viewmodel and to keep it with the ui concern.
        /// </summary>
        private Button CheckFailuresAndGetFailedLinkButton()
        {
            var vm = DataContext as FinishedPageViewModel;
            if (vm == null) return null;

            Button failedLink = null;

            // Sections are checked in the order prerequisites, component groups, post-install
            // tasks, and only the first section with a failure gets a link and navigation changes.
            if (vm.Prerequisites.Any(x => x.Progress == ProgressState.Failed))
            {
                var foundPreReq = vm.Prerequisites.FirstOrDefault(x => x.Progress == ProgressState.Failed);
                if (foundPreReq != null)
                {
                    // Each null-conditional step yields null if the container is not generated yet
                    // or holds no Button; the caller then falls back to the restart check box
                    // logic.
                    failedLink = PrerequisitesItemsControl?.ItemContainerGenerator?.ContainerFromItem(foundPreReq)?.FindVisualChild<Button>();

                    // Continue lets Tab and arrow keys move on past the group box instead of
                    // cycling inside it.
                    KeyboardNavigation.SetTabNavigation(PrerequisitesGroupBox, KeyboardNavigationMode.Continue);
                    KeyboardNavigation.SetDirectionalNavigation(PrerequisitesGroupBox, KeyboardNavigationMode.Continue);
                }
            }
            else if (vm.ComponentGroups.Any(x => x.Progress == ProgressState.Failed))
            {
                var foundGroup = vm.ComponentGroups.First(x => x.Progress == ProgressState.Failed);
                if (foundGroup != null)
                {
                    failedLink = CompGroupsItemsControl?.ItemContainerGenerator?.ContainerFromItem((foundGroup))?.FindVisualChild<Button>();

                    KeyboardNavigation.SetTabNavigation(CompGroupsGroupBox, KeyboardNavigationMode.Continue);
                    KeyboardNavigation.SetDirectionalNavigation(CompGroupsGroupBox, KeyboardNavigationMode.Continue);
                }
            }
            else if (vm.PostInstallTasks.Any(x => x.Progress == ProgressState.Failed))
            {
                var foundGroup = vm.PostInstallTasks.First(x => x.Progress == ProgressState.Failed);
                if (foundGroup != null)
                {
                    failedLink = PostInstallItemsControl?.ItemContainerGenerator?.ContainerFromItem(foundGroup)?.FindVisualChild<Button>();

                    KeyboardNavigation.SetTabNavigation(PostInstallGroupBox, KeyboardNavigationMode.Continue);
                    KeyboardNavigation.SetDirectionalNavigation(PostInstallGroupBox, KeyboardNavigationMode.Continue);
                }
            }
            return failedLink;
        }
    }
}

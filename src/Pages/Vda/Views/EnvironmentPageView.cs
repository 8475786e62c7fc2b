/*
 * Code-behind that moves keyboard focus among the environment choices on the environment page. On
 * load it focuses the MCS image choice and listens for the view model's main-window lost-focus
 * event to do the same again. Each time the view becomes visible it focuses the choice that
 * matches the view model's current Environment value. All of these go through the Focus helper,
 * which waits and then queues the focus change on the element's dispatcher.
 */
using System;
using System.CodeDom.Compiler;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xaml;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Vda.Views
{
    /// <summary>
    ///     Interaction logic for EnvironmentPageView.xaml
    /// </summary>
    [DataTemplated(typeof (EnvironmentPageViewModel))]
    public partial class EnvironmentPageView
    {
        public EnvironmentPageView()
        {
            InitializeComponent();
            // Loaded sets the default focus once the view is in the tree, while IsVisibleChanged
            // runs on every later showing of the page.
            Loaded += OnLoaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs evtArgs)
        {
            // Only the change to visible matters; hiding the page leaves focus alone.
            if (!(bool)evtArgs.NewValue)
                return;

            var viewModel = DataContext as EnvironmentPageViewModel;

            if (viewModel != null)
            {
                Keyboard.ClearFocus();

                // An Environment value other than these three cases leaves no element focused,
                // since focus was already cleared above.
                switch (viewModel.Environment)
                {
                    case VdaEnvironment.MasterMcs:
                        ObrotroFocusManager.SetFocusedElement(MasterMcsImage, true);
                        Focus(MasterMcsImage);
                        break;

                    case VdaEnvironment.MasterPvs:
                        ObrotroFocusManager.SetFocusedElement(MasterPvsImage, true);
                        Focus(MasterPvsImage);
                        break;

                    case VdaEnvironment.EndUser:
                        ObrotroFocusManager.SetFocusedElement(RadioEndUser, true);
                        Focus(RadioEndUser);
                        break;
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SetInitialFocus(sender, routedEventArgs);

            var pageViewModel = DataContext as EnvironmentPageViewModel;
            if (pageViewModel != null)
            {
                // Removing the handler before adding it keeps exactly one subscription if Loaded
                // fires more than once, so one lost-focus event does not refocus twice.
                pageViewModel.OnMainWindowsLostKeyboardFocus -= OnMainWindowsLostKeyboardFocus;
                pageViewModel.OnMainWindowsLostKeyboardFocus += OnMainWindowsLostKeyboardFocus;
            }
        }

        private void OnMainWindowsLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetInitialFocus(sender, e);
        }

        private static void Focus(UIElement uIElement)
        {
            // Delay to ensure focus works, for some reason it doesn't always work just in a dispatch
            Thread.Sleep(200);

            // Input priority runs after work already queued at higher priorities such as render
            // and data binding, so the element is ready when focus is set. If the element has no
            // dispatcher, nothing is queued.
            uIElement.Dispatcher?.BeginInvoke(
                DispatcherPriority.Input,
                new Action(() =>
                {
                    // Sets both keyboard focus and logical focus on the element.
                    Keyboard.Focus(uIElement);
                    uIElement.Focus();
                }));
        }

        /// <summary>
        /// Called from Loaded and from the lost-focus event. If the MCS image is not loaded yet,
        /// each call adds a Loaded handler that focuses it later.
        /// </summary>
        public void SetInitialFocus(object sender, RoutedEventArgs eventArgs)
        {
            if (MasterMcsImage.IsLoaded)
            {
                Focus(MasterMcsImage);
            }
            else
            {
                MasterMcsImage.Loaded += (s, e) => { Focus(MasterMcsImage); };
            }
        }

        /// <summary>
        /// Acts only when the new value is true and the MCS image is loaded, and it sets keyboard
        /// focus at once, with no delay.
        /// </summary>
        private void SetFocus(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && MasterMcsImage.IsLoaded)
            {
                Keyboard.Focus(MasterMcsImage);
            }
        }
    }
}

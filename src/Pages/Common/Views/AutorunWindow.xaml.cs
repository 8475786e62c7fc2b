/*
 * Code-behind for the autorun window, which is driven by an AutoRunWindowViewModel. The
 * constructor loads this assembly's auto data templates before InitializeComponent builds the
 * XAML, binds the view model, and closes the window whenever the view model raises Closing. Quit
 * does not close the window directly: it resets the application type and then calls Close on the
 * view model. The MoreInfo click handlers and the ShowCurrentToolTip command open popups by
 * setting IsVisible on a MoreInfoViewModel.
 */
using Obrotro.Console.CommonControls;
using Obrotro.Console.CommonControls.Tools;
using Obrotro.MetaInstaller.UI.Common.Controls;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    /// <summary>
    /// Interaction logic for AutorunWindow.xaml
    /// </summary>
    public partial class AutorunWindow : Window
    {
        /// <summary>
        /// Kept so that QuitClick can ask the view model to close; the constructor subscribes to
        /// its Closing event.
        /// </summary>
        private readonly AutoRunWindowViewModel _viewModel;

        public AutorunWindow(AutoRunWindowViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            _viewModel = viewModel;

            // Called with this window's own assembly before InitializeComponent, so whatever it
            // loads is in place when the XAML is built.
            AutoDataTemplateResourceDictionary.LoadAutoDataTemplates(Assembly.GetAssembly(typeof(AutorunWindow)));
            DataContext = viewModel;
            InitializeComponent();

            MouseLeftButtonDown += (a, b) => DragMove();
            
            // The view model decides when the window closes: each Closing event it raises closes
            // this window.
            _viewModel.Closing += (sender, args) => { Close(); };

            Loaded += (o, e) => ScreenReaderTools.SetInitialFocus();

            // When focus leaves Cancel it moves to DdcInstallationButton, so keyboard navigation
            // wraps back to the buttons instead of leaving them.
            Cancel.LostKeyboardFocus += CancelOnLostKeyboardFocus;
        }

        private void CancelOnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
        {
            DdcInstallationButton.Focus();
        }

        private void QuitClick(object sender, RoutedEventArgs e)
        {
            // Quitting sets ApplicationType to None, so no application type is left selected,
            // before the view model closes the window through Closing.
            MetaInstallerApplication.ApplicationType = MetaInstallerApplication.MetainstallerApplicationType.None;
            _viewModel.Close();
        }

        /// <summary>
        /// Each MoreInfo handler opens its popup by setting IsVisible on the MoreInfoViewModel in
        /// the named element's DataContext; the cast throws if that DataContext is of another type.
        /// </summary>
        private void StudioMoreInfoClick(object sender, RoutedEventArgs e)
        {
            ((MoreInfoViewModel)StudioMoreInfo.DataContext).IsVisible = true;
        }

        private void ObrotroWebStudioMoreInfoClick(object sender, RoutedEventArgs e)
        {
            ((MoreInfoViewModel)ObrotroWebStudioMoreInfo.DataContext).IsVisible = true;
        }

        private void ObrotroDirectorMoreInfoClick(object sender, RoutedEventArgs e)
        {
            ((MoreInfoViewModel)ObrotroDirectorMoreInfo.DataContext).IsVisible = true;
        }

        private void PrintServerMoreInfoClick(object sender, RoutedEventArgs e)
        {
            ((MoreInfoViewModel)PrintServerMoreInfo.DataContext).IsVisible = true;
        }

        private void ObrotroLicenseServerMoreInfoClick(object sender, RoutedEventArgs e)
        {
            ((MoreInfoViewModel)ObrotroLicenseServerMoreInfo.DataContext).IsVisible = true;
        }

        private void ObrotroStoreFrontMoreInfoClick(object sender, RoutedEventArgs e)
        {
            ((MoreInfoViewModel)ObrotroStoreFrontMoreInfo.DataContext).IsVisible = true;
        }

        private void UserCredentialMoreInfoClick(object sender, RoutedEventArgs e)
        {
            ((MoreInfoViewModel)UserCredentialMoreInfo.DataContext).IsVisible = true;
        }

        private void SPAMoreInfoClick(object sender, RoutedEventArgs e)
        {
            ((MoreInfoViewModel)SPAMoreInfo.DataContext).IsVisible = true;
        }

        private void SRMoreInfoClick(object sender, RoutedEventArgs e)
        {
            ((MoreInfoViewModel)SRMoreInfo.DataContext).IsVisible = true;
        }

        private void WemAgentMoreInfoClick(object sender, RoutedEventArgs e)
        {
            ((MoreInfoViewModel)WemAgentMoreInfo.DataContext).IsVisible = true;
        }

        /// <summary>
        /// Opens the popup for the control that has keyboard focus. It acts only when that control
        /// is a LargeSlabButton3 whose AdditionalContent is an ObrotroTextBlock2 containing an
        /// ObrotroPopup in its visual tree.
        /// </summary>
        private void ShowCurrentToolTipCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            var currentButton = Keyboard.FocusedElement;
            if (currentButton is LargeSlabButton3)
            {
                var info = (currentButton as LargeSlabButton3).AdditionalContent as ObrotroTextBlock2;
                // The null-conditional check handles AdditionalContent that is not an
                // ObrotroTextBlock2; FindVisualChild can also come back empty.
                var popup = info?.FindVisualChild<ObrotroPopup>();
                if (popup != null)
                {
                    ((MoreInfoViewModel)popup.DataContext).IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Runs the same checks as the handler so the command is enabled only when a popup can be
        /// shown; otherwise CanExecute stays false.
        /// </summary>
        private void ShowCurrentToolTipCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var currentButton = Keyboard.FocusedElement;
            if (currentButton is LargeSlabButton3)
            {
                var info = (currentButton as LargeSlabButton3).AdditionalContent as ObrotroTextBlock2;
                var popup = info?.FindVisualChild<ObrotroPopup>();
                if (popup != null)
                {
                    e.CanExecute = true;
                }
            }
        }
    }
}

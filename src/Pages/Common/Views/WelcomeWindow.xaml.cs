using System;
using System.Reflection;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using System.Windows;

namespace Obrotro.MetaInstaller.UI.Pages.Common.Views
{
    public partial class WelcomeWindow
    {
        public WelcomeWindow(AutoRunWindowViewModel viewModel)
        {
            // Checked first so neither the templates nor the XAML are loaded for a null model.
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            // Load DataTemplates by Assembly
            AutoDataTemplateResourceDictionary.LoadAutoDataTemplates(Assembly.GetExecutingAssembly());

            // Data templates from this assembly are registered before InitializeComponent so the
            // XAML can resolve view models to their views.
            InitializeComponent();
            DataContext = viewModel;

            // Button Event
            StartButtonXd.Click += new RoutedEventHandler(OnSplashStartButtonClick);
            StartButtonXa.Click += new RoutedEventHandler(OnSplashStartXAButtonClick);

            // Drag to Move
            MouseLeftButtonDown += (sender, args) => { DragMove(); };

            // The cancel button is made visible only if high contrast is on when the window is
            // built; later changes are not tracked.
            CheckDisplayCancelButton();
        }

        /// <summary>
        ///     determines when to display the cancel button and does so
        ///     we display the cancel button for accessibility reasons when high contrast is on
        /// </summary>
        private void CheckDisplayCancelButton()
        {
            if (SystemParameters.HighContrast)
            {
                CancelButton.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void ShowAutorunWindow()
        {
            AutoRunWindowViewModel viewModel = (AutoRunWindowViewModel)DataContext;

            // The same view model instance is passed to the next window, which is placed at this
            // window's current position.
            AutorunWindow window = new AutorunWindow(viewModel);
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            window.Left = this.Left;
            window.Top = this.Top;
            viewModel.Visible = System.Windows.Visibility.Visible;

            Close();
        }

        private void OnSplashStartButtonClick(object sender, RoutedEventArgs args)
        {
            // The application type is set before the next window is created so that it sees the
            // chosen type.
            MetaInstallerApplication.ApplicationType = MetaInstallerApplication.MetainstallerApplicationType.Xd;
            ShowAutorunWindow();
        }

        private void OnSplashStartXAButtonClick(object sender, RoutedEventArgs args)
        {
            MetaInstallerApplication.ApplicationType = MetaInstallerApplication.MetainstallerApplicationType.Xa;
            ShowAutorunWindow();
        }

        /// <summary>
        ///     Fires when content has been rendered in the WelcomeWindow
        ///     focuses on the backup focusable element (MainWindow)
        ///     this is to synchronize a11y focus with main window focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WelcomeContentRendered(object sender, EventArgs e)
        {
            // Topmost is cleared after the first render so the window stops staying above others,
            // and Activate then brings it to the front.
            Topmost = false;
            Activate();
            MainWindow.Focus();
        }

        public static bool UseAltFont
        {
            get
            {
                // True only on that OS with the exact culture name "zh-CN".
                return InstallationEnvironment.OSVersion == OS.ChineseWinSvr16 &&
                   System.Globalization.CultureInfo.CurrentCulture.Name == "zh-CN";
            }
        }        
    }
}

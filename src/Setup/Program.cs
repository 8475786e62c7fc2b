namespace Obrotro.MetaInstaller.Setup
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;

    using Microsoft.Practices.Unity;
    using Obrotro.Console.CommonControls.DialogHost;
    using Obrotro.Console.CommonControls.Services;
    using Obrotro.MetaInstaller.UI.Views;

    /// <summary>
    /// The setup exe of every product; the product is the one named by the exe's file name (XenDesktopVdaSetup.exe, ...).
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The file the launcher that started this setup creates and waits for this setup to delete.
        /// </summary>
        private const string AutoRunWaitingFileName = "Obrotro AutoRun Waiting";

        [STAThread]
        public static int Main(string[] args)
        {
            var product = MetaInstallerApplication.ProductFromExeName(Assembly.GetEntryAssembly().Location);
            var application = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            application.Startup += (sender, e) => Start(application, product, args);
            return application.Run();
        }

        private static void Start(Application application, ProductName product, string[] args)
        {
            var container = new UnityContainer();
            container.RegisterInstance<IDialogHost>(new DefaultDialogHost(null));
            container.RegisterInstance<IMessageDialog>(new MessageDialog());
            InstallationEnvironment.Initialize(container, new InstallationManager(product), new InstallerUserPrefs());

            var prefs = InstallationEnvironment.UserPrefs;
            prefs.ResumeAfterRestart(InstallationEnvironment.AvailableInstallationGroups);
            var preWizard = MetaInstallerApplication.ParseCommandLine(args, prefs, InstallationEnvironment.AvailableInstallationGroups) && !prefs.InstallationResuming;

            MetaInstallerApplication.MainApplication = new MetaInstallerApplication();
            var wizard = MetaInstallerApplication.MainApplication.CreateWizardViewModel();
            if (preWizard)
            {
                // Before Initialize, so that the wizard's pre-wizard state finds the launcher's view model on the splash.
                MetaInstallerApplication.MainApplication.ShowWelcomeWindow(wizard);
            }

            wizard.Initialize();
            var window = new MetaInstallerWindow { DataContext = wizard };
            MetaInstallerWpfApplication.MetaInstallerWindow = window;
            application.MainWindow = window;

            // Without /NOSPLASHSCREEN, preselected components or an installation to resume after a restart, the wizard begins in its pre-wizard state: the launcher.
            if (preWizard)
            {
                wizard.ShowPreWizardState();
            }
            else
            {
                MetaInstallerApplication.GetSingleInstanceMutex();
                wizard.Visible = Visibility.Visible;
            }

            DeleteAutoRunWaitingFile();
        }

        private static void DeleteAutoRunWaitingFile()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AutoRunWaitingFileName);
            try
            {
                File.Delete(path);
            }
            catch (IOException ex)
            {
                Log.TraceException(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.TraceException(ex);
            }
        }
    }
}

namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Obrotro.MetaInstaller.Exceptions;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.Views;
    using Obrotro.MetaInstaller.UI.Pages.Connector.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.PrintServer.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.RemotePC.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.SPA.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.SR.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.UserCredential.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;
    using Obrotro.MetaInstaller.WizardFramework;

    /// <summary>
    /// The running setup program: which product it installs (from the name its exe was started under), what the
    /// command line asked for, the product's wizard, the maintenance dialog and the single-instance lock.
    /// </summary>
    public class MetaInstallerApplication
    {
        /// <summary>
        /// The edition the user chose on the splash screen or the launcher passed on the command line.
        /// </summary>
        public enum MetainstallerApplicationType
        {
            None,
            Xd,
            Xa,
            XA = Xa,
            CloudVda
        }

        private const string SingleInstanceMutexName = @"Global\Obrotro MetaInstaller";

        private static readonly Dictionary<string, ProductName> ProductsByExeName =
            new Dictionary<string, ProductName>(StringComparer.OrdinalIgnoreCase)
            {
                { "XenDesktopServerSetup", ProductName.Server },
                { "XenDesktopVdaSetup", ProductName.Vda },
                { "XenDesktopSRSetup", ProductName.SR },
                { "XenDesktopConnectorSetup", ProductName.Connector },
                { "XenDesktopUserCredentialServiceSetup", ProductName.UserCredential },
                { "XenDesktopPrintServerSetup", ProductName.PrintServer },
                { "XenDesktopSPASetup", ProductName.SPA },
                { "XenDesktopRemotePCSetup", ProductName.RemotePC },
            };

        private static Mutex _singleInstanceMutex;

        public static MetainstallerApplicationType ApplicationType { get; set; }

        public static MetaInstallerApplication MainApplication { get; set; }

        /// <summary>
        /// The product that the setup exe at <paramref name="exePath"/> installs (path or file name, with or without ".exe").
        /// </summary>
        public static ProductName ProductFromExeName(string exePath)
        {
            // Either separator: the name may come from a Windows path while the tests run elsewhere.
            var name = exePath.Substring(exePath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - ".exe".Length);
            }

            ProductName product;
            if (!ProductsByExeName.TryGetValue(name, out product))
            {
                throw new ArgumentException("No product is installed by a setup program named '" + exePath + "'.", "exePath");
            }

            return product;
        }

        /// <summary>
        /// The file name of the setup exe that installs <paramref name="product"/>.
        /// </summary>
        internal static string SetupExeName(ProductName product)
        {
            return ProductsByExeName.First(pair => pair.Value == product).Key + ".exe";
        }

        /// <summary>
        /// Reads the switches the launcher passes: <c>/components NAME[,NAME]</c> puts the groups of
        /// <paramref name="groups"/> with those command-line names into <c>PreselectedComponents</c>;
        /// <c>/XENAPP</c> and <c>/XENDESKTOP</c> set <see cref="ApplicationType"/>.
        /// Switches are not case-sensitive; other arguments are logged and ignored.
        /// </summary>
        /// <returns>Whether the splash screen and then the launcher open: false after <c>/NOSPLASHSCREEN</c> (what the launcher
        /// passes to the setups it starts) or when <c>/components</c> preselected a group; the wizard then opens directly.</returns>
        public static bool ParseCommandLine(string[] args, InstallerUserPrefs prefs, IEnumerable<IInstallableComponentGroup> groups)
        {
            var showSplash = true;

            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i].Trim();

                if (string.Equals(arg, "/components", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                {
                    i++;
                    PreselectComponents(args[i], prefs, groups);
                }
                else if (string.Equals(arg, "/NOSPLASHSCREEN", StringComparison.OrdinalIgnoreCase))
                {
                    showSplash = false;
                }
                else if (string.Equals(arg, "/XENAPP", StringComparison.OrdinalIgnoreCase))
                {
                    ApplicationType = MetainstallerApplicationType.Xa;
                }
                else if (string.Equals(arg, "/XENDESKTOP", StringComparison.OrdinalIgnoreCase))
                {
                    ApplicationType = MetainstallerApplicationType.Xd;
                }
                else if (arg.Length > 0)
                {
                    Log.TraceErr("Ignoring unknown command-line argument '{0}'.", arg);
                }
            }

            return showSplash && prefs.PreselectedComponents.Count == 0;
        }

        /// <summary>
        /// Takes the lock that keeps a second installer GUI from running at the same time; when another setup holds it,
        /// reports that and exits.
        /// </summary>
        public static void GetSingleInstanceMutex()
        {
            if (_singleInstanceMutex != null)
            {
                return;
            }

            Mutex mutex = null;
            var acquired = false;
            try
            {
                mutex = new Mutex(false, SingleInstanceMutexName);
                acquired = mutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                // The setup that held it ended without releasing it: the lock is ours now.
                acquired = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                // Another user's setup holds the lock.
                Log.TraceException(ex);
            }

            if (acquired)
            {
                _singleInstanceMutex = mutex;
                return;
            }

            if (mutex != null)
            {
                mutex.Dispose();
            }

            CoreUtilities.ReportError(new MetaInstallerException("Another installation is already in progress. Wait for it to finish, then try again.", "AnotherInstanceRunning"));
            CoreUtilities.Exit(InstallResult.Failed);
        }

        /// <summary>
        /// Releases the lock taken by <see cref="GetSingleInstanceMutex"/>, when this setup holds it.
        /// </summary>
        public static void ReleaseSingleInstanceMutex()
        {
            if (_singleInstanceMutex == null)
            {
                return;
            }

            try
            {
                _singleInstanceMutex.ReleaseMutex();
            }
            catch (ApplicationException ex)
            {
                Log.TraceException(ex);
            }

            _singleInstanceMutex.Dispose();
            _singleInstanceMutex = null;
        }

        /// <summary>
        /// Creates the wizard of the running product (<c>InstallationEnvironment.Manager.ProductName</c>) with a new data model.
        /// </summary>
        public MainWindowViewModel CreateWizardViewModel()
        {
            var container = InstallationEnvironment.Container;
            var product = InstallationEnvironment.Manager.ProductName;
            var name = product.MetaInstallerArpName;

            switch (product)
            {
                case ProductName.Server:
                    return new ServerMainWindowViewModel(container, new ServerDataModel(), null, name);
                case ProductName.Vda:
                    return new VdaMainWindowViewModel(container, new VdaDataModel(), null, name);
                case ProductName.SR:
                    return new SRMainWindowViewModel(container, new SRDataModel(), null, name);
                case ProductName.Connector:
                    return new ConnectorMainWindowViewModel(container, new ConnectorDataModel(), null, name);
                case ProductName.UserCredential:
                    return new UserCredentialMainWindowViewModel(container, new UserCredentialDataModel(), null, name);
                case ProductName.PrintServer:
                    return new PrintServerMainWindowViewModel(container, new PrintServerDataModel(), null, name);
                case ProductName.SPA:
                    return new SPAMainWindowViewModel(container, new SPADataModel(), null, name);
                case ProductName.RemotePC:
                    return new RemotePCMainWindowViewModel(container, new VdaDataModel(), null, name);
                default:
                    throw new MetaInstallerException("No wizard for product " + product + ".", true);
            }
        }

        /// <summary>
        /// Shows the maintenance dialog (add, remove, reconfigure) of an installed product.
        /// </summary>
        /// <returns>The mode the user chose, or null when the user quit.</returns>
        public InstallMode? ShowArpPage()
        {
            var product = InstallationEnvironment.Manager.ProductName;
            var viewModel = new ARPPageViewModel { VdaSetup = product == ProductName.Vda || product == ProductName.RemotePC };
            var view = new ARPPageView { DataContext = viewModel };
            view.ShowDialog();
            return viewModel.Result;
        }

        /// <summary>
        /// Shows the splash screen with the running product's launcher view model; choosing an edition there opens the launcher.
        /// </summary>
        public void ShowWelcomeWindow(MainWindowViewModel wizard)
        {
            AutoRunWindowViewModel autoRun;
            switch (InstallationEnvironment.Manager.ProductName)
            {
                case ProductName.Server:
                    autoRun = new ServerAutoRunViewModel((ServerMainWindowViewModel)wizard);
                    break;
                case ProductName.Vda:
                    autoRun = new VdaAutoRunViewModel((VdaMainWindowViewModel)wizard);
                    break;
                case ProductName.SR:
                    autoRun = new SRAutoRunViewModel((SRMainWindowViewModel)wizard);
                    break;
                case ProductName.Connector:
                    autoRun = new ConnectorAutoRunViewModel((ConnectorMainWindowViewModel)wizard);
                    break;
                case ProductName.UserCredential:
                    autoRun = new UserCredentialAutoRunViewModel((UserCredentialMainWindowViewModel)wizard);
                    break;
                case ProductName.PrintServer:
                    autoRun = new PrintServerAutoRunViewModel((PrintServerMainWindowViewModel)wizard);
                    break;
                case ProductName.SPA:
                    autoRun = new SPAAutoRunViewModel((SPAMainWindowViewModel)wizard);
                    break;
                case ProductName.RemotePC:
                    autoRun = new RemotePCAutoRunViewModel((RemotePCMainWindowViewModel)wizard);
                    break;
                default:
                    throw new MetaInstallerException("No launcher for product " + InstallationEnvironment.Manager.ProductName + ".", true);
            }

            // The splash holds the launcher's view model until it opens the launcher window; a wizard that goes back to
            // its pre-wizard state finds the view model here and shows that launcher again.
            var splash = new WelcomeWindow(autoRun);
            MetaInstallerWpfApplication.AutoRunWindow = splash;
            splash.Show();
        }

        private static void PreselectComponents(string names, InstallerUserPrefs prefs, IEnumerable<IInstallableComponentGroup> groups)
        {
            var available = groups == null ? new List<IInstallableComponentGroup>() : groups.ToList();

            foreach (var name in names.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()))
            {
                var group = available.FirstOrDefault(g => string.Equals(g.CommandLineName, name, StringComparison.OrdinalIgnoreCase));
                if (group == null)
                {
                    Log.TraceErr("The component '{0}' given on the command line cannot be installed here; ignoring it.", name);
                    continue;
                }

                if (!prefs.PreselectedComponents.Contains(group))
                {
                    prefs.PreselectedComponents.Add(group);
                }
            }
        }
    }
}

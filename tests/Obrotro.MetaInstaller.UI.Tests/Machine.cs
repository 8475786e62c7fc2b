[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Obrotro.MetaInstaller.UI.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceProcess;
    using System.Text;
    using System.Threading;
    using Microsoft.Practices.Unity;
    using Microsoft.Win32;
    using Obrotro.Console.CommonControls.DialogHost;
    using Obrotro.Console.CommonControls.Services;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.WizardFramework;
    using Xunit;


    /// <summary>
    /// The machine the tests install on: Mono's registry made to read as Windows Server 2022, the msiexec stand-in
    /// first on PATH, and the start's set-up of the environment for one product, with a user who answers dialogs.
    /// </summary>
    internal static class Machine
    {
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string ProductOptionsKey = @"SYSTEM\CurrentControlSet\Control\ProductOptions";

        /// <summary>
        /// The static constructor runs once per test run, before any member of Machine is used. It
        /// writes the OS version and product type values, and the test settings turn off parallel
        /// tests, so no two tests touch this shared state at once.
        /// </summary>
        static Machine()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                // The two version numbers are written as DWORDs and the build number as a string,
                // the same value types the OS registry uses.
                key.SetValue("CurrentMajorVersionNumber", 10, RegistryValueKind.DWord);
                key.SetValue("CurrentMinorVersionNumber", 0, RegistryValueKind.DWord);
                key.SetValue("CurrentBuildNumber", "20348");
            }

            using (var key = Registry.LocalMachine.CreateSubKey(ProductOptionsKey))
            {
                key.SetValue("ProductType", "ServerNT");
            }

            var root = AppDomain.CurrentDomain.BaseDirectory;
            // This walks up from the test output folder to the solution root. Outside the solution
            // tree, GetDirectoryName reaches null, Path.Combine throws, and Machine's type
            // initializer fails.
            while (!File.Exists(Path.Combine(root, "MetaInstaller.sln")))
            {
                root = Path.GetDirectoryName(root);
            }

            // The stand-in built in this test build's configuration (bin/<Configuration>/net48).
            var output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // For example, a base directory of …/bin/Debug/net48/ is trimmed so that Name is
            // "net48" and Parent is "Debug", which gives stubs/msiexec/bin/Debug/net48.
            var msiexec = Path.Combine(root, "stubs", "msiexec", "bin", output.Parent.Name, output.Name);
            Environment.SetEnvironmentVariable("PATH", msiexec + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            MsiexecLog = Path.Combine(Path.GetTempPath(), "metainstaller-tests-msiexec.log");
            Environment.SetEnvironmentVariable("MSIEXEC_STANDIN_LOG", MsiexecLog);
        }

        public static string MsiexecLog { get; private set; }

        public static UiThread UiThread { get; } = new UiThread();

        public static User User { get; private set; }

        /// <summary>
        /// ExitResult is set through the wizard's ExitAction and stays null until the wizard exits.
        /// </summary>
        public static InstallResult? ExitResult { get; private set; }

        /// <summary>
        /// Gets or sets the registrations (names under the Uninstall key) that an older release (7.15) left on the machine:
        /// the next <see cref="Start"/> finds them there.
        /// </summary>
        public static string[] OlderRelease { get; set; }

        /// <summary>
        /// Makes the machine read as another kind of Windows ("WinNT" a workstation, "LanmanNT" a domain controller)
        /// until the value returned is disposed.
        /// </summary>
        public static RegistryValue ProductType(string productType)
        {
            // Disposing the returned value puts back the ProductType that was there before.
            return new RegistryValue(ProductOptionsKey, "ProductType", productType);
        }

        /// <summary>
        /// Sets the environment up as the start does for <paramref name="product"/> with the command line <paramref name="args"/>,
        /// on a machine where nothing of the product is installed but the <see cref="OlderRelease"/>.
        /// </summary>
        public static void Start(ProductName product, params string[] args)
        {
            // The test thread is the UI thread; the background work of the test before has ended.
            SynchronizationContext.SetSynchronizationContext(UiThread);
            // This runs whatever the previous test left posted and waits, for at most 30 s, until
            // its background work has ended.
            Until(() => UiThread.Idle);
            // Registrations of earlier tests are removed first; then the older release is written.
            // OlderRelease is cleared afterwards, so it applies to one Start only.
            Uninstall();
            foreach (var name in OlderRelease ?? new string[0])
            {
                using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey + "\\" + name))
                {
                    key.SetValue("DisplayVersion", "7.15.0.0");
                }
            }

            OlderRelease = null;
            File.Delete(MsiexecLog);
            // Each start begins with no forced msiexec exit code.
            Environment.SetEnvironmentVariable("MSIEXEC_STANDIN_EXITCODE", null);
            MetaInstallerApplication.ApplicationType = MetaInstallerApplication.MetainstallerApplicationType.None;
            User = new User();
            ExitResult = null;

            var container = new UnityContainer();
            // The same User is both the dialog host and the message dialog, so every dialog a page
            // opens ends up in User.Messages.
            container.RegisterInstance<IDialogHost>(User);
            container.RegisterInstance<IMessageDialog>(User);
            // Every service reads as running, and because no names are given, Exists is false for
            // every service.
            container.RegisterInstance<ServiceManager>(new Services(ServiceControllerStatus.Running));
            InstallationEnvironment.Initialize(container, new InstallationManager(product), new InstallerUserPrefs());
            InstallationEnvironment.UserPrefs.ResumeAfterRestart(InstallationEnvironment.AvailableInstallationGroups);
            MetaInstallerApplication.ParseCommandLine(args, InstallationEnvironment.UserPrefs, InstallationEnvironment.AvailableInstallationGroups);
            MetaInstallerApplication.MainApplication = new MetaInstallerApplication();
        }

        /// <summary>
        /// Starts <paramref name="product"/>'s wizard as the start does, with its components preselected by <paramref name="components"/>.
        /// </summary>
        public static MainWindowViewModel StartWizard(ProductName product, string components)
        {
            Start(product, "/components", components, "/NOSPLASHSCREEN");
            return CreateWizard();
        }

        /// <summary>
        /// Creates and initializes the started product's wizard as the start does.
        /// </summary>
        public static MainWindowViewModel CreateWizard()
        {
            var wizard = MetaInstallerApplication.MainApplication.CreateWizardViewModel();
            // ExitResult receives the result the wizard exits with.
            wizard.ExitAction = result => ExitResult = result;
            wizard.Initialize();
            return wizard;
        }

        public static T Page<T>(this MainWindowViewModel wizard) where T : WizardPage
        {
            // Single fails the test when the wizard has no page of type T or more than one.
            return wizard.Pages.OfType<T>().Single();
        }

        public static void Next(this MainWindowViewModel wizard)
        {
            wizard.NextCommand.Execute(null);
        }

        /// <summary>
        /// Presses Next (accepting the EULA) until the wizard shows a <typeparamref name="T"/>, waiting while the progress
        /// page installs.
        /// </summary>
        public static T NextTo<T>(this MainWindowViewModel wizard) where T : WizardPage
        {
            // Next is pressed at most 15 times. If T never shows, the assertion below fails
            // instead of looping forever. When T is already current, nothing is pressed.
            for (var i = 0; i < 15 && !(wizard.CurrentPage is T); i++)
            {
                var eula = wizard.CurrentPage as EulaPageViewModel;
                if (eula != null)
                {
                    eula.Accept = true;
                }

                wizard.Next();
                // This waits while the progress page installs. Until fails the test after about 30
                // s.
                Until(() => !(wizard.CurrentPage is ProgressPageViewModel));
            }

            return Assert.IsAssignableFrom<T>(wizard.CurrentPage);
        }

        /// <summary>
        /// Waits (up to 30 s) for <paramref name="condition"/>, which a page meets on a background thread; meanwhile the
        /// test thread, as the UI thread, runs what that work hands back.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            // Run(0) first runs what is already posted without waiting. Each of up to 600 rounds
            // then waits at most 50 ms for a post, about 30 s in all. The condition is checked
            // once more so the assertion reports the final state.
            UiThread.Run(0);
            for (var i = 0; i < 600 && !condition(); i++)
            {
                UiThread.Run(50);
            }

            Assert.True(condition());
        }

        /// <summary>
        /// Removes every product registration that a test's install left in the registry.
        /// </summary>
        public static void Uninstall()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                foreach (var name in key.GetSubKeyNames())
                {
                    key.DeleteSubKeyTree(name);
                }
            }

            // The upgrade-code index written by a test is removed as well. Passing false means a
            // missing key does not throw.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Classes\Installer\UpgradeCodes", false);
        }
    }

    /// <summary>
    /// The wizard's UI thread, as WPF's dispatcher makes it on Windows: what a page's background work hands back (a
    /// BackgroundWorker's completion) waits for the test thread, which runs it between the user's steps.
    /// </summary>
    internal sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _posted = new BlockingCollection<Action>();
        private int _operations;

        /// <summary>
        /// Gets a value indicating whether no background work is running and nothing it handed back waits.
        /// </summary>
        public bool Idle
        {
            // Both counts are needed: a running operation may not have posted its completion yet.
            get { return _operations == 0 && _posted.Count == 0; }
        }

        public override void OperationStarted()
        {
            // Interlocked is used because background threads may change the count while Idle reads
            // it on the test thread.
            Interlocked.Increment(ref _operations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _operations);
        }

        /// <summary>
        /// Post only queues the callback for the test thread. Send is not overridden, so it still
        /// runs the callback at once on the caller's thread.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            _posted.Add(() => d(state));
        }

        /// <summary>
        /// Runs what was handed back, waiting up to <paramref name="millisecondsTimeout"/> for the first of it.
        /// </summary>
        public void Run(int millisecondsTimeout)
        {
            Action callback;
            // After the first callback the timeout drops to 0. Later callbacks run only if they
            // are already queued, including any posted by a callback, and Run returns as soon as
            // the queue is empty.
            while (_posted.TryTake(out callback, millisecondsTimeout))
            {
                callback();
                millisecondsTimeout = 0;
            }
        }
    }

    /// <summary>
    /// A server on 127.0.0.1 that takes each connection, reads the request (its first line kept in <see cref="Request"/>)
    /// and answers with the HTTP <c>status</c> (nothing when null) before closing it. With a certificate it speaks TLS and
    /// the machine trusts that certificate while the server runs.
    /// </summary>
    internal sealed class Listener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port. Port reads the chosen number after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 _certificate;

        public Listener(string status, X509Certificate2 certificate = null)
        {
            _certificate = certificate;
            if (certificate != null)
            {
                // The validation callback is static and applies to every HTTPS request in the
                // process. With two certificate listeners alive at once, the later one's callback
                // wins, and either Dispose clears it.
                ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => cert.GetCertHashString() == certificate.GetCertHashString();
            }

            _listener.Start();
            // The thread is a background thread, so it does not keep the test process alive.
            new Thread(() => Serve(status)) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public string Request { get; private set; }

        public void Dispose()
        {
            ServicePointManager.ServerCertificateValidationCallback = null;
            // Stop makes AcceptTcpClient throw, which ends Serve through its outer catch.
            _listener.Stop();
        }

        private void Serve(string status)
        {
            try
            {
                while (true)
                {
                    using (var client = _listener.AcceptTcpClient())
                    {
                        try
                        {
                            Answer(client.GetStream(), status);
                        }
                        catch (Exception)
                        {
                            // A client broke off (a TLS handshake tried again, say): the server takes the next one.
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The server was stopped: its thread must not end the test run.
            }
        }

        private void Answer(Stream stream, string status)
        {
            if (_certificate != null)
            {
                var ssl = new SslStream(stream);
                ssl.AuthenticateAsServer(_certificate);
                stream = ssl;
            }

            // With a null status, the connection is closed right after the accept, and after the
            // TLS handshake when there is a certificate, without any answer.
            if (status != null)
            {
                var reader = new StreamReader(stream);
                // Request is set before the answer is written, so a client that has its answer can
                // already read it. Headers are read up to the blank line; any body is ignored.
                Request = reader.ReadLine();
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }

                // Content-Length 0 and Connection: close tell the client there is nothing more to
                // wait for.
                var answer = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                stream.Write(answer, 0, answer.Length);
            }
        }
    }

    /// <summary>
    /// The service manager of the test machine (Mono has none): only the named services are found, every service is in
    /// one state and starts with Windows.
    /// </summary>
    internal sealed class Services : ServiceManager
    {
        private readonly ServiceControllerStatus _status;
        private readonly string[] _existing;

        public Services(ServiceControllerStatus status, params string[] existing)
        {
            _status = status;
            _existing = existing;
        }

        public override bool Exists(string serviceName)
        {
            return _existing.Contains(serviceName);
        }

        public override ServiceControllerStatus Status(string serviceName)
        {
            return _status;
        }

        public override ServiceStartMode StartType(string serviceName)
        {
            return ServiceStartMode.Automatic;
        }
    }

    /// <summary>
    /// The user in front of the wizard (and the place its dialogs show): records every message shown and answers each
    /// question with <see cref="Answer"/>.
    /// </summary>
    internal sealed class User : IMessageDialog, IDialogHost
    {
        public User()
        {
            Messages = new List<string>();
            Answer = true;
        }

        public List<string> Messages { get; private set; }

        public bool Answer { get; set; }

        public System.Windows.DependencyObject Owner
        {
            get { return null; }
        }

        public int ShowMessage(IDialogHost host, MessageDialogIcon icon, string message, Collection<string> buttons)
        {
            return ShowMessage(host, icon, message, buttons, 0);
        }

        public int ShowMessage(IDialogHost host, MessageDialogIcon icon, string message, Collection<string> buttons, int defaultButton)
        {
            Messages.Add(message);
            // Answer true picks button 0 and false picks the last button. With an empty button
            // list and Answer false, the result is -1.
            return Answer ? 0 : buttons.Count - 1;
        }

        public void ShowMessage(IDialogHost host, object viewModel)
        {
            Messages.Add(viewModel.ToString());
        }

        public bool Show(IDialogHost host, object viewModel)
        {
            Messages.Add(viewModel.ToString());
            return Answer;
        }

        public MessageDialogButton ShowOkCancelMessage(IDialogHost host, SimpleMessage message)
        {
            Messages.Add(message.ViewModel.Message);
            return Answer ? MessageDialogButton.Ok : MessageDialogButton.Cancel;
        }

        public bool ShowQuestion(IDialogHost host, SimpleMessage message)
        {
            Messages.Add(message.ViewModel.Message);
            return Answer;
        }

        public bool ShowQuestion(IDialogHost host, string message)
        {
            Messages.Add(message);
            return Answer;
        }

        public void ShowError(IDialogHost host, string message)
        {
            Messages.Add(message);
        }

        public void ShowError(IDialogHost host, Exception exception)
        {
            Messages.Add(exception.Message);
        }

        public void ShowProgressWindow(IDialogHost host, Action action)
        {
            // The action runs on the calling thread, and this returns only when it has finished.
            action();
        }
    }

    /// <summary>
    /// Sets a value of the machine's registry for a test and puts the old one back afterwards.
    /// </summary>
    internal sealed class RegistryValue : IDisposable
    {
        private readonly string _key;
        private readonly string _name;
        private readonly object _old;

        /// <summary>
        /// Machine's set-up is forced to run before the old value is read, so a later first use of
        /// Machine cannot overwrite the value set here.
        /// </summary>
        public RegistryValue(string key, string name, string value)
        {
            // The test machine's own set-up of the registry comes first.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Machine).TypeHandle);
            _key = key;
            _name = name;
            using (var registryKey = Registry.LocalMachine.CreateSubKey(key))
            {
                // GetValue gives null when the value is absent. In that case Dispose deletes the
                // value instead of restoring one, and passing false means it does not throw if the
                // value is already gone.
                _old = registryKey.GetValue(name);
                registryKey.SetValue(name, value);
            }
        }

        public void Dispose()
        {
            using (var registryKey = Registry.LocalMachine.CreateSubKey(_key))
            {
                if (_old == null)
                {
                    registryKey.DeleteValue(_name, false);
                }
                else
                {
                    registryKey.SetValue(_name, _old);
                }
            }
        }
    }
}

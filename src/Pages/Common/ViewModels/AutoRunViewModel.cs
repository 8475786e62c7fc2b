/*
 * Backs the launcher window that starts the separate setup executables or opens the main installer
 * wizard. Each Launch override hands an executable name, and sometimes a /components argument, to
 * LaunchAppAndClose. Some overrides catch launch failures and report them to the user, while
 * others let the exception propagate. The StoreFront path first removes the server meta
 * installer's ARP key in one specific state. The three ShowMetaInstaller overloads all end in the
 * set-based one. That one settles the install mode, rebuilds the wizard view model or its
 * preselected components when needed, takes the single-instance mutex, and then swaps this window
 * for the wizard.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Obrotro.MetaInstaller;
using Obrotro.MetaInstaller.Server.Components;
using Obrotro.MetaInstaller.UI;
using Obrotro.MetaInstaller.WizardFramework;
using Microsoft.Win32;
using ThreadState = System.Threading.ThreadState;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public class AutoRunViewModel : AutoRunWindowViewModel
    {
        /// <summary>
        /// Replaced by CreateNewMetaInstallerMainWindowViewModel, which calls Dispose on the
        /// current value first, so it must already be set before a rebuild happens.
        /// </summary>
        protected MainWindowViewModel MetaInstallerMainWindowViewModel { get; set; }

        /// <summary>
        /// Determine whether an existing product has been installed.
        /// </summary>
        private static bool ExistingMetaInstallerInstalled
        {
            // Read from the shared installation manager's component, not the Server-specific
            // manager built in LaunchObrotroStoreFrontInstallation.
            get { return InstallationEnvironment.Manager.GetComponent<MetaInstallerComponent>().AlreadyInstalled; }
        }

        public override void Close()
        {
            // Shuts down the whole WPF application with exit code 0, not just this window.
            Application.Current.Shutdown(0);
        }

        public override void LaunchServerInstallation()
        {
            LaunchAppAndClose("XenDesktopServerSetup.exe");
        }

        public override void LaunchVdaInstallation()
        {
            // Launch failures here are shown to the user through ReportError with the executable
            // name and the exception message. Overrides without a try block let the exception
            // reach their caller.
            try
            {
                LaunchAppAndClose("XenDesktopVdaSetup.exe");
            }
            catch (Exception exception)
            {
                CoreUtilities.ReportError(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.PageStrings.InstallationOptions_FailedToStartApplication,
                        "XenDesktopVdaSetup.exe",
                        exception.Message));
            }
        }
        public override void LaunchVdaForServersInstallation()
        {
            LaunchAppAndClose("XenDesktopVdaSetup.exe");
        }

        public override void LaunchObrotroStudioInstallation()
        {
            // The same server setup executable is reused for single components, each named by the
            // /components argument.
            LaunchAppAndClose("XenDesktopServerSetup.exe", "/components DESKTOPSTUDIO");
        }

        public override void LaunchObrotroWebStudioInstallation()
        {
            LaunchAppAndClose("XenDesktopServerSetup.exe", "/components WEBSTUDIO");
        }

        public override void LaunchObrotroDirectorInstallation()
        {
            LaunchAppAndClose("XenDesktopServerSetup.exe", "/components DESKTOPDIRECTOR");
        }

        public override void LaunchObrotroLicenseServerInstallation()
        {
            LaunchAppAndClose("XenDesktopServerSetup.exe", "/components LICENSESERVER");
        }

        public override void LaunchObrotroStoreFrontInstallation()
        {
            try
            {
                // A dedicated manager for the Server product is built here so its meta installer
                // component can be cast to ServerMetaInstallerComponent to reach
                // ServerMIArpKeyPath.
                var mgr = new InstallationManager(ProductName.Server);
                var metaComponent = (ServerMetaInstallerComponent)mgr.GetComponent<MetaInstallerComponent>();

                // Cleanup runs only when some version is reported installed, this one is not, and
                // every listed component group state is NotInstalled.
                if (metaComponent.AVersionIsInstalled
                    && !metaComponent.AlreadyInstalled
                    && BrokerServicesComponentGroupState == InstallState.NotInstalled
                    && ManagementConsoleComponentGroupState == InstallState.NotInstalled
                    && WebStudioComponentGroupState == InstallState.NotInstalled
                    && DmcComponentGroupState == InstallState.NotInstalled
                    && LicenseServerComponentGroupState == InstallState.NotInstalled
                    && SPAComponentGroupState == InstallState.NotInstalled
                    && metaComponent != null)
                {
                    string _serverMIArpKeyPath = metaComponent.ServerMIArpKeyPath;
                    if (RegistryUtilities.CheckRegKeyExists(_serverMIArpKeyPath))
                    {
                        Log.TraceMsg("Removing ARP keys for product: '{0}', ARP Keys: '{1}'", ProductName.Server.ToString(), _serverMIArpKeyPath);
                        // DeleteSubKeyTree removes the key and all of its subkeys under
                        // HKEY_LOCAL_MACHINE.
                        Registry.LocalMachine.DeleteSubKeyTree(_serverMIArpKeyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during the cleanup is only logged, so the StoreFront installer below
                // is launched either way.
                Log.TraceException(ex);
            }

            LaunchAppAndClose(StoreFrontComponent.StoreFrontInstallerPath, null, true);
        }

        public override void LaunchPrintServerInstallation()
        {
            LaunchAppAndClose("XenDesktopPrintServerSetup.exe");
        }

        public override void LaunchUserCredentialInstallation()
        {
            LaunchAppAndClose("XenDesktopUserCredentialServiceSetup.exe");
        }

        public override void LaunchSPAInstallation()
        {
            LaunchAppAndClose("XenDesktopSPASetup.exe");
        }

        public override void LaunchSRInstallation()
        {
            LaunchAppAndClose("XenDesktopSRSetup.exe");
        }

        public override void LaunchConnectorInstallation()
        {
            LaunchAppAndClose("XenDesktopConnectorSetup.exe");
        }

        public override void LaunchWemAgentInstallation()
        {
            try
            {
                // The agent installer's full path is built from WemInstallerPath plus the
                // executable name.
                LaunchAppAndClose(Path.Combine(WemInstallerPath, WemAgentInstallerExeName), null, true);
            }
            catch (Exception exception)
            {
                CoreUtilities.ReportError(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.PageStrings.InstallationOptions_FailedToStartApplication,
                        WemAgentInstallerExeName,
                        exception.Message));
            }
        }

        protected void ShowMetaInstaller()
        {
            // An empty group set means no components were requested. On an existing installation
            // this leads to the ARP page.
            ShowMetaInstaller(new HashSet<IInstallableComponentGroup>());
        }

        protected void ShowMetaInstaller(string groupName)
        {
            HashSet<IInstallableComponentGroup> groups;

            try
            {
                // Single throws InvalidOperationException when zero or several groups match. For
                // example, an unknown groupName lands in the catch and behaves like the
                // parameterless overload.
                IInstallableComponentGroup group = InstallationEnvironment.AvailableInstallationGroups.Single((IInstallableComponentGroup g) => g.CommandLineName == groupName);
                groups = new HashSet<IInstallableComponentGroup> { group };
            }
            catch (InvalidOperationException)
            {
                groups = new HashSet<IInstallableComponentGroup>();
            }

            ShowMetaInstaller(groups);
        }

        public static string EdocsTitle
        {
            get { return Resources.PageStrings.InstallationOptions_Button_eDocs_Title; }
        }

        public static string KnowledgebaseTitle
        {
            get { return Resources.PageStrings.InstallationOptions_Button_KnowledgeCenter_Title; }
        }

        protected void ShowMetaInstaller(HashSet<IInstallableComponentGroup> groups)
        {
            if (groups == null)
            {
                throw new ArgumentNullException("groups");
            }

            var mustRebuildWizard = false;
            var mustSelectComponents = false;

            // The install mode is reconsidered only when a product is already installed. Otherwise
            // the current mode is kept and no rebuild is forced.
            if (ExistingMetaInstallerInstalled)
            {
                var newMode = InstallationEnvironment.InstallationMode;
                if (groups.Count == 0)
                {
                    //  Hide the MainWindow page.
                    Visible = Visibility.Hidden;

                    //  Launch the ARP page.
                    var selection = MetaInstallerApplication.MainApplication.ShowArpPage();
                    // A null selection from the ARP page means the user cancelled, so the
                    // installer exits with UserCancelled.
                    if (selection == null)
                    {
                        //  The user cancelled. Exit.
                        CoreUtilities.Exit(InstallResult.UserCancelled);
                    }
                    else
                    {
                        newMode = selection.Value;
                    }
                }
                else
                {
                    // In this case, we will always do Modify.
                    newMode = InstallMode.Modify;
                }

                // A mode change, such as moving from the current mode to Modify, invalidates the
                // existing wizard, so it must be rebuilt.
                mustRebuildWizard = InstallationEnvironment.InstallationMode != newMode;
                InstallationEnvironment.InstallationMode = newMode;
            }

            // With the mode unchanged, the wizard is refreshed only if the preselection differs
            // from the request. For example, preselected {A} with groups {A, B} gives 1 != 2, so
            // components are reselected.
            if (!mustRebuildWizard)
            {
                if (groups.Count == 0)
                {
                    // An empty request clears any earlier preselection by forcing a reselect
                    // whenever one exists.
                    mustSelectComponents = InstallationEnvironment.UserPrefs.PreselectedComponents.Count > 0;
                }
                else
                {
                    mustSelectComponents = InstallationEnvironment.UserPrefs.PreselectedComponents.Count != groups.Count || !InstallationEnvironment.UserPrefs.PreselectedComponents.All(groups.Contains);
                }
            }

            if (mustRebuildWizard || mustSelectComponents)
            {
                // While upgrading, existing preselections are kept and the requested groups are
                // added to them. In every other case the set is replaced.
                if (!InstallationEnvironment.Upgrading)
                {
                    InstallationEnvironment.UserPrefs.PreselectedComponents.Clear();
                }

                if (groups != null)
                {
                    foreach (IInstallableComponentGroup group in groups)
                    {
                        InstallationEnvironment.UserPrefs.PreselectedComponents.Add(group);
                    }
                }

                // The wizard view model is recreated so it reads the updated mode and preselected
                // components.
                CreateNewMetaInstallerMainWindowViewModel();
            }

            // If the MetaInstaller's GUI is being launched, use the Mutex to prevent other installers from running.
            MetaInstallerApplication.GetSingleInstanceMutex();

            //  Show the MetaInstaller Main Window
            MetaInstallerMainWindowViewModel.Visible = Visibility.Visible;
            // The launcher is hidden only after the wizard is made visible.
            Visible = Visibility.Hidden;
            DisableSpinners();
        }

        private void CreateNewMetaInstallerMainWindowViewModel()
        {
            // The old wizard view model is disposed before a new one takes its place.
            MetaInstallerMainWindowViewModel.Dispose();
            MetaInstallerMainWindowViewModel = MetaInstallerApplication.MainApplication.CreateWizardViewModel();
            MetaInstallerMainWindowViewModel.Initialize();
            // The window's DataContext is switched only after Initialize, so bindings attach to a
            // fully initialized view model.
            MetaInstallerWpfApplication.MetaInstallerWindow.DataContext = MetaInstallerMainWindowViewModel;
        }
    }
}

/*
 * Drives the final page of the server install wizard. When the page activates, it works out
 * whether the machine is in a domain and which component groups ended up installed. From that it
 * decides which post-install tools to offer, and which to pre-tick, as pairs of Enabled and value
 * flags. When the page is validated with any action other than Cancel, each ticked tool is started
 * through CoreUtilities.RunProcessAsync. The tool's launch path comes from a registry value, or,
 * for Director, from the DMC component's URL. PageActivate must run before PageValidate, because
 * the launch flags are only ever set to true in PageActivate.
 */
using System;
using System.Linq;
using System.DirectoryServices.ActiveDirectory;
using System.Security;
using Obrotro.MetaInstaller.Server.Components;
using Obrotro.MetaInstaller.UI.Pages.Common;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.WizardFramework;
using System.Security.Authentication;
using Obrotro.MetaInstaller.Server.ComponentGroups;
using Obrotro.MetaInstaller.SPA.ComponentGroups;

namespace Obrotro.MetaInstaller.UI.Pages.Server.ViewModels
{
    public class ServerFinishedPageViewModel : FinishedPageViewModel
    {
        /// <summary>
        /// Backing fields for the bindable properties. Each launch flag has a matching Enabled
        /// flag, and PageActivate only sets a launch flag to true when its Enabled flag is true.
        /// </summary>
        private bool _launchStudio;
        private bool _launchWebStudio;
        private bool _launchDirector;
        private bool _launchSiteManager;
        private bool _launchSPAAdminConsole;
        private bool _launchSPAAdminConsoleEnabled;
        private bool _launchStudioEnabled;
        private bool _launchWebStudioEnabled;
        private bool _launchDirectorEnabled;
        private bool _launchSiteManagerEnabled;
        private bool _inDomain;
        private bool _openStoreFront;
        private bool _openStoreFrontEnabled;
        private bool _installingOutsideDomain;

        public ServerFinishedPageViewModel(MainWindowViewModel mainWindowViewModel, ServerDataModel dataModel) : base(mainWindowViewModel, dataModel)
        {
        }

        /// <summary>
        /// True only for a fresh install on a machine that is not in a domain, where the StoreFront
        /// group did not reach the Installed state. It is set before PageActivate's early return,
        /// so it also holds after a failed or canceled run.
        /// </summary>
        public bool InstallingOutsideDomain
        {
            get => _installingOutsideDomain;
            // Every setter stores its value through the base OnPropertyChanged helper, which takes
            // the field by ref and the property as an expression.
            set => OnPropertyChanged(ref _installingOutsideDomain, value, () => InstallingOutsideDomain);
        }

        public bool OpenStoreFrontEnabled
        {
            get => _openStoreFrontEnabled;
            set => OnPropertyChanged(ref _openStoreFrontEnabled, value, () => OpenStoreFrontEnabled);
        }

        public bool LaunchStudioEnabled
        {
            get => _launchStudioEnabled;
            set => OnPropertyChanged(ref _launchStudioEnabled, value, () => LaunchStudioEnabled);
        }

        public bool LaunchWebStudioEnabled
        {
            get => _launchWebStudioEnabled;
            set => OnPropertyChanged(ref _launchWebStudioEnabled, value, () => LaunchWebStudioEnabled);
        }

        public bool LaunchDirectorEnabled
        {
            get => _launchDirectorEnabled;
            set => OnPropertyChanged(ref _launchDirectorEnabled, value, () => LaunchDirectorEnabled);
        }

        public bool LaunchSiteManagerEnabled
        {
            get => _launchSiteManagerEnabled;
            set => OnPropertyChanged(ref _launchSiteManagerEnabled, value, () => LaunchSiteManagerEnabled);
        }

        public bool LaunchSPAAdminConsoleEnabled
        {
            get => _launchSPAAdminConsoleEnabled;
            set => OnPropertyChanged(ref _launchSPAAdminConsoleEnabled, value, () => LaunchSPAAdminConsoleEnabled);
        }

        public bool LaunchSPAAdminConsole
        {
            get => _launchSPAAdminConsole;
            set => OnPropertyChanged(ref _launchSPAAdminConsole, value, () => LaunchSPAAdminConsole);
        }

        public bool LaunchStudio
        {
            get => _launchStudio;
            set => OnPropertyChanged(ref _launchStudio, value, () => LaunchStudio);
        }

        public bool LaunchWebStudio
        {
            get => _launchWebStudio;
            set => OnPropertyChanged(ref _launchWebStudio, value, () => LaunchWebStudio);
        }

        public bool LaunchDirector
        {
            get => _launchDirector;
            set => OnPropertyChanged(ref _launchDirector, value, () => LaunchDirector);
        }

        public bool LaunchSiteManager
        {
            get => _launchSiteManager;
            set => OnPropertyChanged(ref _launchSiteManager, value, () => LaunchSiteManager);
        }

        public bool OpenStoreFront
        {
            get => _openStoreFront;
            set => OnPropertyChanged(ref _openStoreFront, value, () => OpenStoreFront);
        }

        public bool InDomain
        {
            get => _inDomain;
            set => OnPropertyChanged(ref _inDomain, value, () => InDomain);
        }

        /// <summary>
        /// These three checks share one rule: each is the negation of
        /// CoreUtilities.IsServerCoreAndFeatureSupported, so they are true unless that flag is set.
        /// </summary>
        private static bool CanLaunchDirector => !CoreUtilities.IsServerCoreAndFeatureSupported;

        private static bool CanLaunchWebStudio => !CoreUtilities.IsServerCoreAndFeatureSupported;

        private static bool CanLaunchSPAAdminConsole => !CoreUtilities.IsServerCoreAndFeatureSupported;

        public override Result PageActivate(WizardOperation action)
        {
            // SingleOrDefault returns null when no group of a given type is present, and it throws
            // InvalidOperationException if more than one group matches. Each group type must
            // therefore appear at most once in ComponentGroups.
            var managementConsoleComponentGroup = ComponentGroups.SingleOrDefault(c => c.ComponentGroup is ManagementConsoleComponentGroup);
            var dmcComponentGroup = ComponentGroups.SingleOrDefault(c => c.ComponentGroup is DmcComponentGroup);
            var webStudioComponentGroup = ComponentGroups.SingleOrDefault(c => c.ComponentGroup is WebStudioComponentGroup);
            var storeFrontComponentGroup = ComponentGroups.SingleOrDefault(c => c.ComponentGroup is StoreFrontComponentGroup);
            var brokerComponentGroup = ComponentGroups.SingleOrDefault(c => c.ComponentGroup is BrokerServicesComponentGroup);
            var spaAdminComponentGroup = ComponentGroups.SingleOrDefault(c => c.ComponentGroup is SPABrokerComponentGroup);
            var isInDomain = false;
            // The base result is kept and returned unchanged on every path, whatever the launch
            // options turn out to be.
            Result result = base.PageActivate(action);

            try
            {
                // The only purpose of this call is its success or failure. If it returns, the
                // machine counts as in a domain; if it throws anything, isInDomain stays false.
                // The two catch blocks differ only in the message they log.
                Domain.GetComputerDomain();
                isInDomain = true;
            }
            catch (AuthenticationException)
            {
                Log.TraceErr("This is not a domain user, do not offer to launch Desktop Studio.");
            }
            catch
            {
                Log.TraceErr("Computer is not in a domain, do not offer to launch Desktop Studio.");
            }

            InDomain = isInDomain;
            InstallingOutsideDomain = InstallationEnvironment.InstallationMode == InstallMode.Install && !InDomain && !IsComponentInstalled(storeFrontComponentGroup);

            // Only a completed, non-failed, non-canceled Install offers launch options. For other
            // installation modes, or for a failed or canceled run, every launch flag keeps its
            // earlier value, which is false unless it was set before.
            if (InstallationEnvironment.InstallationMode != InstallMode.Install || State == FinishedState.Failed || State == FinishedState.Canceled)
            {
                return result;
            }

            // Site Manager is offered whenever the broker group installed inside a domain, even if
            // several component groups were selected.
            if (isInDomain)
            {
                LaunchSiteManagerEnabled = isInDomain && IsComponentInstalled(brokerComponentGroup);
                // During an upgrade the option can still be enabled, but it starts unticked. The
                // same pattern is used for every other tool below.
                LaunchSiteManager = LaunchSiteManagerEnabled && !InstallationEnvironment.Upgrading;
            }

            // The remaining tools are offered only when exactly one component group is selected.
            // With two groups selected, for example, only the Site Manager option can appear.
            if (ComponentGroups.Count(comp => comp.IsSelected) == 1)
            {
                // Desktop Studio and Director need domain membership. Web Studio, StoreFront and
                // the SPA console below do not.
                if (isInDomain)
                {
                    LaunchStudioEnabled = IsComponentInstalled(managementConsoleComponentGroup);
                    LaunchStudio = LaunchStudioEnabled && !InstallationEnvironment.Upgrading;

                    LaunchDirectorEnabled = IsComponentInstalled(dmcComponentGroup) && CanLaunchDirector;
                    LaunchDirector = LaunchDirectorEnabled && !InstallationEnvironment.Upgrading;
                }

                LaunchWebStudioEnabled = IsComponentInstalled(webStudioComponentGroup) && CanLaunchWebStudio;
                LaunchWebStudio = LaunchWebStudioEnabled && !InstallationEnvironment.Upgrading;

                OpenStoreFrontEnabled = IsComponentInstalled(storeFrontComponentGroup);
                OpenStoreFront = OpenStoreFrontEnabled && !InstallationEnvironment.Upgrading;

                LaunchSPAAdminConsoleEnabled = IsComponentInstalled(spaAdminComponentGroup) && CanLaunchSPAAdminConsole;
                LaunchSPAAdminConsole = LaunchSPAAdminConsoleEnabled && !InstallationEnvironment.Upgrading;
            }

            return result;
        }

        /// <summary>
        /// A null group view model, meaning the group is not present, gives a null Progress, which
        /// compares unequal to Installed and yields false.
        /// </summary>
        private static bool IsComponentInstalled(ComponentGroupViewModel componentGroupViewModel)
        {
            return componentGroupViewModel?.Progress == ProgressState.Installed;
        }

        public override Result PageValidate(WizardOperation action)
        {
            // Cancel skips every launch. Any other action tries each ticked tool in turn and then
            // defers to the base validation.
            if (action != WizardOperation.Cancel)
            {
                if (LaunchSiteManager)
                {
                    // Each launch has its own try block, so one failing tool does not stop the
                    // ones after it. Failures are logged and never change the result.
                    try
                    {
                        Log.TraceMsg("Initiating Site Manager.");
                        // The cast with "as string" yields null if the value is missing or is not
                        // a string, and that null is passed on to RunProcessAsync as-is.
                        var installLocation = RegistryUtilities.GetRegValue(@"Software\Obrotro\SiteManager\", @"LaunchPath") as string;
                        CoreUtilities.RunProcessAsync(installLocation, string.Empty, true);
                    }
                    catch
                    {
                        Log.TraceErr("Unable to launch Site Manager, ignoring errors silently.");
                    }
                }

                if (LaunchStudio)
                {
                    try
                    {
                        Log.TraceMsg("Initiating Desktop Studio.");
                        var installLocation = RegistryUtilities.GetRegValue(@"Software\Obrotro\DesktopStudio\", @"LaunchPath") as string;
                        CoreUtilities.RunProcessAsync(installLocation, string.Empty, true);
                    }
                    catch
                    {
                        Log.TraceErr("Unable to launch Desktop Studio, ignoring errors silently.");
                    }
                }

                if (LaunchWebStudio)
                {
                    try
                    {
                        Log.TraceMsg("Initiating Web Studio.");
                        var installLocation = RegistryUtilities.GetRegValue(@"Software\Obrotro\WebStudio\", @"LaunchPath") as string;
                        CoreUtilities.RunProcessAsync(installLocation, string.Empty, true);
                    }
                    catch
                    {
                        Log.TraceErr("Unable to launch Web Studio, ignoring errors silently.");
                    }
                }

                if (LaunchDirector)
                {
                    try
                    {
                        Log.TraceMsg("Initiating Director.");
                        // Director is opened from the URL held by the DMC component, not from a
                        // registry path.
                        var directorUrl = InstallationEnvironment.Manager.GetComponent<DMCComponent>().DirectorUrl;
                        CoreUtilities.RunProcessAsync(directorUrl, string.Empty, true);
                    }
                    catch
                    {
                        Log.TraceErr("Unable to launch Director, ignoring errors silently.");
                    }
                }

                if (OpenStoreFront)
                {
                    try
                    {
                        Log.TraceMsg("Initiating StoreFrontConsole.");
                        var installLocation = RegistryUtilities.GetRegValue(@"SOFTWARE\Obrotro\DeliveryServicesManagement", @"AdminMscFileLocation") as string;
                        CoreUtilities.RunProcessAsync(installLocation, string.Empty, true);
                    }
                    catch (Exception ex)
                    {
                        Log.TraceErr("Failed to Initiate the Store Front Console, exception {0}", ex.Message);
                    }
                }

                if (LaunchSPAAdminConsole)
                {
                    try
                    {
                        Log.TraceMsg("Initiating SPA Admin Console.");
                        // The SPA console's launch path is read from its own registry key, in the
                        // same way as the other tools.
                        var installLocation = RegistryUtilities.GetRegValue(@"Software\Obrotro\Obrotro Access Security\Admin Service", @"LaunchPath") as string;
                        CoreUtilities.RunProcessAsync(installLocation, string.Empty, true);
                    }
                    catch
                    {
                        Log.TraceErr("Unable to launch SPA Admin Console, ignoring errors silently.");
                    }
                }
            }

            // The base validation result is returned for every action, whether or not any launch
            // succeeded.
            return base.PageValidate(action);
        }
    }
}

/*
 * Walks the server wizard through its real pages on the machine that Machine sets up. Each test
 * may seed HKLM values (licensing, features, LocalDB, a WebStudio launch path), then calls the
 * private Start, which goes through Machine.StartWizard and accepts the EULA. The test moves on
 * with Next or NextTo and waits with Machine.Until while the test thread runs the background
 * work's posts. Outcomes are read from Machine.User.Messages, the msiexec log and the registry.
 * Dispose removes the keys a test wrote, and Machine.Start clears the Uninstall registrations, so
 * state from one test does not reach the next.
 */
namespace Obrotro.MetaInstaller.UI.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using Microsoft.Practices.Unity;
    using Microsoft.Win32;
    using Obrotro.MetaInstaller.Components;
    using Obrotro.MetaInstaller.Server.ComponentGroups;
    using Obrotro.MetaInstaller.UI.Controls;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Server.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.WizardFramework;
    using Xunit;

    /// <summary>
    /// The Delivery Controller wizard as XenDesktopServerSetup.exe starts it, walked through its real pages.
    /// </summary>
    public class ServerWizardTests : IDisposable
    {
        /// <summary>
        /// Used in two places: as a registration name under the Uninstall key in StartUpgrade, and
        /// as the product code that the rollback test expects to see after "/x" in the msiexec log.
        /// </summary>
        private const string BrokerProductCode = "{ED48492F-59D5-456A-B39B-1A64A3A6F414}";
        /// <summary>
        /// HKLM keys that single tests create; Dispose deletes each of them.
        /// </summary>
        private const string LicensingKey = @"SOFTWARE\Obrotro\Licensing";
        private const string FeaturesKey = @"SOFTWARE\Obrotro\MetaInstall\Features";
        private const string LocalDbKey = @"SOFTWARE\Microsoft\Microsoft SQL Server Local DB";
        private const string WebStudioKey = @"Software\Obrotro\WebStudio";

        /// <summary>
        /// xUnit calls this after every test; passing false lets a test that never wrote one of
        /// these keys still tear down without throwing.
        /// </summary>
        public void Dispose()
        {
            foreach (var key in new[] { LicensingKey, FeaturesKey, LocalDbKey, WebStudioKey })
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        /// <summary>
        /// With true, the Services registered before the install names the telemetry service, so
        /// the CEIP page follows the progress page. With false, the Services from Machine.Start
        /// stays, which finds no service at all.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WalksFromTheEulaToTheFinishPageInstallingTheControllerAndOffersCallHomeWithItsTelemetryService(bool serviceInstalled)
        {
            // Next skips the pages that are off on a fresh install of the Controller: upgrade, license server, controllers.
            var wizard = Start("CONTROLLER");
            // Start already pressed Next on the EULA, so the component page comes first.
            Assert.IsType<ComponentPageViewModel>(wizard.CurrentPage);
            wizard.Next();
            var features = Assert.IsType<ServerFeaturesPageViewModel>(wizard.CurrentPage);
            // With only CONTROLLER chosen, the first option (SQL Server, as the prerequisites test
            // indexes it) is visible and the second is not.
            Assert.Equal(new[] { true, false }, features.ListOfOptions.Take(2).Select(o => o.Visible));
            wizard.NextTo<FirewallPageViewModel>();
            // The memory check reports through the User on the way to the firewall page; User
            // records the message and returns.
            Assert.Contains(PageStrings.PhysicalMemoryCheck_UIMessage, Machine.User.Messages);

            // Call Home is offered on a fresh install, which brings the Telemetry service; the CEIP page after the
            // install is shown only when the service is there.
            Assert.True(wizard.Page<CeipPageViewModel>().Enabled);
            // The service manager is swapped here, after the pages before the install and before
            // the Next that starts it.
            wizard.NextTo<SummaryPageViewModel>();
            if (serviceInstalled)
            {
                InstallationEnvironment.Container.RegisterInstance<ServiceManager>(new Services(ServiceControllerStatus.Running, TelemetryServiceComponent.ServiceName));
            }

            wizard.Next();
            // Pumps the test-thread queue until the install's completion has moved the wizard off
            // the progress page.
            Machine.Until(() => !(wizard.CurrentPage is ProgressPageViewModel));
            Assert.Equal(serviceInstalled, wizard.CurrentPage is CeipPageViewModel);
            wizard.NextTo<ServerFinishedPageViewModel>();

            // The log named in MSIEXEC_STANDIN_LOG; Machine.Start deletes it, so it holds only
            // this test's msiexec runs.
            var log = File.ReadAllText(Machine.MsiexecLog);
            Assert.Contains("SQLEXPR_x64.msi", log);
            Assert.Contains("Broker_x64.msi", log);
            Assert.Equal(InstallState.Installed, InstallationEnvironment.Manager.ComponentGroups.OfType<BrokerServicesComponentGroup>().Single().InstallationStatus(true));
        }

        [Fact]
        public void WebStudioAsksForATestedControllerAddressAndIsLaunchedAtTheEnd()
        {
            // The script only touches a marker file. Deleting the marker first keeps a marker from
            // an earlier run from satisfying the final wait.
            var launched = Path.Combine(Path.GetTempPath(), "webstudio-launched");
            var launcher = Path.Combine(Path.GetTempPath(), "webstudio.sh");
            File.Delete(launched);
            File.WriteAllText(launcher, "#!/bin/sh\ntouch '" + launched + "'\n");
            // The script needs the execute bit to be started as a process.
            Process.Start("chmod", "+x " + launcher).WaitForExit();
            using (var key = Registry.LocalMachine.CreateSubKey(WebStudioKey))
            {
                key.SetValue("LaunchPath", launcher);
            }

            var wizard = Start("WEBSTUDIO");
            var components = Assert.IsType<ComponentPageViewModel>(wizard.CurrentPage);
            // The command line preselects WEBSTUDIO and nothing else.
            Assert.Equal(new[] { "WEBSTUDIO" }, components.AvailableComponentGroups.Where(g => g.IsSelected).Select(g => g.ComponentGroup.CommandLineName));
            var page = wizard.NextTo<ServerControllerPageViewModel>();
            Assert.False(page.NextButtonEnabled);

            AddressViewModel address;
            // A Listener with a null status accepts each connection and closes it without an
            // answer; the asserts show that a connection alone passes the address test. WcfPort
            // points the test at this listener's port.
            using (var controller = new Listener(null))
            {
                InstallationEnvironment.UserPrefs.WcfPort = controller.Port;
                // The spaces around the address do not reach the install: the msiexec log is later
                // expected to hold CONTROLLERS=127.0.0.1.
                address = Add(page, " 127.0.0.1 ");
                Assert.True(address.TestSuccess);
                Assert.True(page.NextButtonEnabled);
            }

            // The listener has stopped by now, so testing the same address again fails and sets
            // the failure message.
            page.TestCommand.Execute(address);
            Machine.Until(() => !address.Testing);
            Assert.False(address.TestSuccess);
            Assert.Equal(PageStrings.AddressEntry_Test_Failed, address.ErrorMessage);

            var finished = wizard.NextTo<ServerFinishedPageViewModel>();
            Assert.Contains("CONTROLLERS=127.0.0.1", File.ReadAllText(Machine.MsiexecLog));
            Assert.True(finished.LaunchWebStudio);
            // Closing with LaunchWebStudio set starts the launcher. Until waits up to 30 s for the
            // marker because the script runs in its own process.
            wizard.CloseCommand.Execute(null);
            Machine.Until(() => File.Exists(launched));
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void TextLeftInTheAddressBoxIsOfferedForAdding(bool addIt, bool movesOn)
        {
            var wizard = Start("WEBSTUDIO");
            var page = wizard.NextTo<ServerControllerPageViewModel>();
            // A first address, so that typing the same text again below is a duplicate.
            Add(page, "127.0.0.1");

            // The same address again, left in the box: asked to add it, the page finds it cannot and stays;
            // declined, the wizard goes on without it.
            page.CurrentRegistryBasedAddress.Address = "127.0.0.1";
            // User.Answer is what ShowQuestion returns for the add question.
            Machine.User.Answer = addIt;
            wizard.Next();
            Assert.Contains(PageStrings.ControllerPage_QuestionAdd, Machine.User.Messages);
            // Only after agreeing to add does the page try, hit the duplicate, and show the error
            // question.
            Assert.Equal(addIt, Machine.User.Messages.Contains(PageStrings.ControllerPage_QuestionError));
            Assert.Equal(movesOn, wizard.CurrentPage is FirewallPageViewModel);
        }

        /// <summary>
        /// The two version and feature pairs decide acceptability; for the second pair the readable
        /// and unreadable license files give the same result.
        /// </summary>
        [Theory]
        [InlineData("11.16.0", "XDT_PLT_UD", true, true)]
        [InlineData("11.17.2", "XDT_PLT_UD_EXPRESS", true, false)]
        [InlineData("11.17.2", "XDT_PLT_UD_EXPRESS", false, false)]
        public void LicenseServerPageKeepsNextOffUntilTheUserAcceptsAnUpgradableLicense(string serverVersion, string feature, bool filesReadable, bool acceptable)
        {
            // An empty increments list makes SetLicensing delete the license folder rather than
            // write a file.
            SetLicensing(serverVersion, feature, filesReadable ? new[] { feature + " OBROTRO 2025.0101" } : new string[0]);
            using (var key = Registry.LocalMachine.CreateSubKey(FeaturesKey))
            {
                // The errors-page test leaves LSErrorsPoi unset and lands on
                // LicenseServerErrorsViewModel; here it is 0 and the compatibility page comes
                // first.
                key.SetValue("LSErrorsPoi", 0, RegistryValueKind.DWord);
            }

            var wizard = Start("CONTROLLER");
            var page = Assert.IsType<LicenseServerCompatiblityViewModel>(wizard.CurrentPage);
            Assert.False(page.NextButtonEnabled);
            // Accepting alone turns Next on only for the acceptable case.
            page.Accepted = true;
            Assert.Equal(acceptable, page.NextButtonEnabled);
            wizard.Next();
            Assert.Equal(acceptable, wizard.CurrentPage is ComponentPageViewModel);
        }

        [Fact]
        public void LicenseErrorsPageNamesTheLicensesAndAsksBeforeGoingOn()
        {
            // Two INCREMENT lines, so the errors message names two licenses, each in the order the
            // file holds them.
            SetLicensing("11.17.2", "XDT_PLT_UD", "XDT_PLT_UD OBROTRO 2022.0101", "XDT_ENT_UD OBROTRO 2023.0515");

            var wizard = Start("CONTROLLER");
            var page = Assert.IsType<LicenseServerErrorsViewModel>(wizard.CurrentPage);
            Assert.Equal(PageStrings.LicenseServerErrorsPage_Step2_IncompatibleLicenses, page.LicenseStepMessage);
            Assert.Equal(
                string.Format(PageStrings.LicenseServerErrorsPage_IncompatibleLicenses_WithInfo, "XDT_PLT_UD", "2022-01-01", "XDT_ENT_UD", "2023-05-15"),
                page.LicenseErrorInfoMessage);

            // Declined, the dialog keeps the wizard on the same page; accepted, the wizard goes on
            // to the components.
            Machine.User.Answer = false;
            wizard.Next();
            Assert.Same(page, wizard.CurrentPage);
            Assert.Contains(PageStrings.LicenseServerErrorsPage_DialogMessage, Machine.User.Messages);
            Machine.User.Answer = true;
            wizard.Next();
            Assert.IsType<ComponentPageViewModel>(wizard.CurrentPage);
        }

        [Fact]
        public void UpgradeAsksToConfirmTheChecklistAndTheUnsupportedFeatures()
        {
            var wizard = StartUpgrade();
            var checklist = Assert.IsType<UpgradePageViewModel>(wizard.CurrentPage);
            // The checklist is built with nine steps, and Next stays off until ReadyToContinue is
            // set.
            Assert.Equal(9, checklist.Steps.Count);
            Assert.False(checklist.NextButtonEnabled);
            checklist.ReadyToContinue = true;

            var unsupported = wizard.NextTo<UnsupportedFeaturesPageViewModel>();
            Assert.False(unsupported.NextButtonEnabled);
            unsupported.ReadyToContinue = true;
            wizard.NextTo<ServerPreUpgradeSiteTestsPageViewModel>();
        }

        /// <summary>
        /// The lower LocalDB version adds one more SQL warning dialog to the one for the site
        /// database.
        /// </summary>
        [Theory]
        [InlineData("13.0", 2)]
        [InlineData("15.0", 1)]
        public void SiteTestsMustRunOrBeSkippedBeforeTheControllerIsUpgraded(string localDbVersion, int sqlWarnings)
        {
            // Creating the version subkey is enough to register that LocalDB; Dispose removes the
            // whole LocalDbKey tree.
            Registry.LocalMachine.CreateSubKey(LocalDbKey + @"\Installed Versions\" + localDbVersion).Dispose();
            var wizard = StartUpgrade();
            ((UpgradePageViewModel)wizard.CurrentPage).ReadyToContinue = true;
            wizard.NextTo<UnsupportedFeaturesPageViewModel>().ReadyToContinue = true;
            var page = wizard.NextTo<ServerPreUpgradeSiteTestsPageViewModel>();

            // On arrival: the memory check, and the SQL Server checks (the site database's version cannot be read here;
            // a LocalDB older than 2017 is named too).
            Assert.Contains(PageStrings.PhysicalMemoryCheck_UIMessage, Machine.User.Messages);
            // User records Show's view model with ToString(); messages ending in DialogViewModel
            // are taken here as the SQL warning dialogs.
            Assert.Equal(sqlWarnings, Machine.User.Messages.Count(m => m.EndsWith("DialogViewModel", StringComparison.Ordinal)));
            Assert.False(page.NextButtonEnabled);

            // The site's services do not answer on this machine: the tests cannot run, and Next stays off.
            page.RunSiteTestsCommand.Execute(null);
            // The service error comes back through the UI thread's queue, so the test waits on the
            // recorded message.
            Machine.Until(() => Machine.User.Messages.Contains(PageStrings.ServerPreUpgradeSiteTests_ServiceError_Message));
            Assert.False(page.NextButtonEnabled);

            // Skip toggles: the first press turns Next on, the second turns it off, and the third
            // turns it on again so NextTo can move on.
            page.SkipSiteTestsCommand.Execute(null);
            Assert.True(page.NextButtonEnabled);
            page.SkipSiteTestsCommand.Execute(null);
            Assert.False(page.NextButtonEnabled);
            page.SkipSiteTestsCommand.Execute(null);
            wizard.NextTo<FirewallPageViewModel>();
        }

        [Fact]
        public void FeaturesPageOnADomainControllerWithoutTheControllerGroupFollowsDirectorAndGoesOn()
        {
            // The value is restored when the using ends, so later tests see ServerNT again.
            using (Machine.ProductType("LanmanNT"))
            {
                var wizard = Start("DESKTOPDIRECTOR");
                var features = wizard.NextTo<ServerFeaturesPageViewModel>();
                Assert.Null(features.ControllerGroup);
                features.DirectorGroup.IsSelected = false;
                // Unselecting and then reselecting Director exercises the page's selection
                // handling when no controller group exists.
                features.DirectorGroup.IsSelected = true;
                wizard.Next();
                Assert.NotSame(features, wizard.CurrentPage);
            }
        }

        [Fact]
        public void FeaturesPageOptionsDecideThePrerequisitesToInstall()
        {
            var wizard = Start("CONTROLLER,DESKTOPDIRECTOR");
            var features = wizard.NextTo<ServerFeaturesPageViewModel>();
            // Index 0 is the SQL Server option and index 1 is Remote Assistance; with Director
            // also chosen, both are visible and preselected.
            var sql = features.ListOfOptions[0];
            var remoteAssistance = features.ListOfOptions[1];
            Assert.True(sql.Visible && sql.IsSelected && remoteAssistance.Visible && remoteAssistance.IsSelected);

            sql.IsSelected = false;
            var summary = wizard.NextTo<SummaryPageViewModel>();
            // Unselecting SQL leaves Remote Assistance as the only prerequisite on the summary.
            Assert.False(InstallationEnvironment.UserPrefs.InstallSqlServer);
            Assert.Equal(new[] { "Windows Remote Assistance" }, summary.Prerequisites.Select(p => p.Component.Name));
        }

        [Fact]
        public void CancellingAFreshInstallRollsItBack()
        {
            var wizard = Start("CONTROLLER");
            wizard.NextTo<SummaryPageViewModel>();

            // The user cancels once the Controller is installed; the progress page has the cancel-and-roll-back command.
            var controller = wizard.Page<ServerProgressPageViewModel>().ComponentGroups.Single(g => g.IsSelected);
            // Cancels from inside the progress callback once the Controller reports Installed, so
            // there is an installed part to roll back.
            controller.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Progress" && controller.Progress == ProgressState.Installed)
                {
                    wizard.CancelCommand.Execute(null);
                }
            };

            var finished = wizard.NextTo<ServerFinishedPageViewModel>();
            Assert.Equal(FinishedState.Canceled, finished.State);
            // The rollback runs msiexec with /x and the Broker product code, and the group then
            // reads as not installed.
            Assert.Contains("/x " + BrokerProductCode, File.ReadAllText(Machine.MsiexecLog));
            Assert.Equal(InstallState.NotInstalled, controller.ComponentGroup.InstallationStatus(true));
        }

        [Fact]
        public void LicenseServerUsageDataChoiceIsAskedAfterItsInstallAndConfigured()
        {
            var wizard = Start("LICENSESERVER");
            var page = wizard.NextTo<LicenseServerComplianceViewModel>();
            Assert.False(page.NextButtonEnabled);
            page.CallHomeChecked = true;
            page.CeipChecked = true;
            // Setting CEIP after Call Home needs Call Home unchecked again by hand, as a radio
            // group would do.
            page.CallHomeChecked = false; // a radio group unchecks the choice before
            Assert.False(page.NeitherChecked);
            wizard.NextTo<ServerFinishedPageViewModel>();
            // Registry.GetValue takes the full HKEY_LOCAL_MACHINE path and returns null when the
            // value is missing.
            Assert.Equal("CEIP", Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + LicensingKey + @"\Telemetry", "Mode", null));
        }

        /// <summary>
        /// Accepts the EULA that every wizard here opens on and presses Next once, so tests begin
        /// at the page after it.
        /// </summary>
        private static MainWindowViewModel Start(string components)
        {
            var wizard = Machine.StartWizard(ProductName.Server, components);
            Assert.IsType<EulaPageViewModel>(wizard.CurrentPage).Accept = true;
            wizard.Next();
            return wizard;
        }

        /// <summary>
        /// Starts the wizard on a machine with an older release of the Controller registered, as its setup left it.
        /// </summary>
        private static MainWindowViewModel StartUpgrade()
        {
            // Registers both the meta installer's ARP name and the Broker product code at version
            // 7.15, which makes this start an upgrade.
            Machine.OlderRelease = new[] { ProductName.Server.MetaInstallerArpName, BrokerProductCode };
            return Start("CONTROLLER");
        }

        private static AddressViewModel Add(ServerControllerPageViewModel page, string text)
        {
            // Counting first lets the wait end when the added address appears, since the add runs
            // in the background.
            var count = page.RegistryBasedAddresses.Count;
            page.CurrentRegistryBasedAddress.Address = text;
            page.AddCommand.Execute(null);
            Machine.Until(() => page.RegistryBasedAddresses.Count > count);
            return page.RegistryBasedAddresses.Last();
        }

        /// <summary>
        /// Points the site's licensing settings at a license server of <paramref name="serverVersion"/> whose license
        /// files hold the INCREMENT lines <paramref name="increments"/> (none: the license files folder is missing).
        /// </summary>
        private static void SetLicensing(string serverVersion, string productFeature, params string[] increments)
        {
            // The folder is shared by every licensing test; each call rewrites site.lic or removes
            // the folder.
            var folder = Path.Combine(Path.GetTempPath(), "metainstaller-tests-licenses");
            if (increments.Length > 0)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllLines(Path.Combine(folder, "site.lic"), increments.Select(line => "INCREMENT " + line + " permanent uncounted"));
            }
            else if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }

            // Dispose deletes this key after the test.
            using (var key = Registry.LocalMachine.CreateSubKey(LicensingKey))
            {
                key.SetValue("LicenseServerName", "ls01.example");
                key.SetValue("LicenseServerVersion", serverVersion);
                key.SetValue("ProductFeature", productFeature);
                key.SetValue("LicenseFilesFolder", folder);
            }
        }
    }
}

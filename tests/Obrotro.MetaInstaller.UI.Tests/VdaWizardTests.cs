/*
 * Walks the VDA and Remote PC wizards and checks how page choices change the component groups, the
 * data model, the user preferences and the msiexec command line. StartVda clears a static on the
 * optional-components page so each test begins like a new run. WalkToFinish takes a wizard from
 * its current page to the finish page, leaving the controller choice for later. The BIOS
 * manufacturer value, held through RegistryValue for a using block, makes the environment page
 * treat the machine as virtual or physical. Listener supplies a local port for controller tests,
 * and EnrollmentToken supplies a token the controller page takes.
 */
namespace Obrotro.MetaInstaller.UI.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Microsoft.Win32;
    using Obrotro.MetaInstaller.Exceptions;
    using Obrotro.MetaInstaller.Properties;
    using Obrotro.MetaInstaller.RemotePC.ComponentGroups;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Obrotro.MetaInstaller.Vda.ComponentGroups;
    using Obrotro.MetaInstaller.Vda.Components;
    using Obrotro.MetaInstaller.WizardFramework;
    using Xunit;

    public class VdaWizardTests
    {
        /// <summary>
        /// Key of the BIOS description whose SystemManufacturer value decides whether the machine
        /// counts as virtual.
        /// </summary>
        private const string BiosKey = @"HARDWARE\DESCRIPTION\System\BIOS";

        /// <summary>
        /// Each case gives: virtual or not, an environment to choose (null keeps the default), the
        /// expected environment, the optional page title's resource name, and whether profile
        /// management, the MCS component and the token address type appear; a virtual machine
        /// defaults to the MCS master and a physical one to end user.
        /// </summary>
        [Theory]
        [InlineData(true, null, VdaEnvironment.MasterMcs, "OptionalComponentPage_PageTitle_Mcs", true, true, false)]
        [InlineData(false, null, VdaEnvironment.EndUser, "OptionalComponentPage_PageTitle_Brokered", false, false, true)]
        [InlineData(false, VdaEnvironment.MasterPvs, VdaEnvironment.MasterPvs, "OptionalComponentPage_PageTitle_Pvs", true, false, false)]
        public void EnvironmentOfTheFirstPageDrivesTheOptionalComponentsAndControllerChoicesAndTheTokenReachesEnrollment(
            bool virtualMachine, VdaEnvironment? chosen, VdaEnvironment expected, string title, bool profileManagement, bool mcs, bool token)
        {
            // The manufacturer string is a virtualization platform's when virtualMachine is true
            // and a hardware maker's otherwise.
            using (new RegistryValue(BiosKey, "SystemManufacturer", virtualMachine ? "VMware, Inc." : "Dell Inc."))
            {
                var wizard = StartVda();
                var environment = Assert.IsType<EnvironmentPageViewModel>(wizard.CurrentPage);
                // A null choice keeps the default that the manufacturer decided.
                environment.Environment = chosen ?? environment.Environment;
                Assert.Equal(expected, environment.Environment);

                var optional = wizard.NextTo<VdaOptionalComponentPageViewModel>();
                // The expected title is read by name through reflection on the static PageStrings
                // property.
                Assert.Equal(typeof(PageStrings).GetProperty(title).GetValue(null), optional.PageTitle);
                Assert.Equal(profileManagement, InstallationEnvironment.UserPrefs.OptionalComponentUpmComponent);
                Assert.Equal(profileManagement, Option(optional, NonLocalizedResources.OptionalComponentVdaPage_UpmDescription).IsSelected);
                // The MCS component joins the VDA group only in the MCS environment.
                Assert.Equal(mcs, VdaGroup().Components.Contains(InstallationEnvironment.Manager.GetComponent<MpsComponent>()));

                // Among these cases, MCS-provided addresses are offered only for MCS and the token
                // address type only for the end-user machine.
                var controllers = wizard.NextTo<VdaControllerPageViewModel>().ComboOptions.Select(o => o.TypeOfAddress).ToList();
                Assert.Equal(mcs, controllers.Contains(AddressType.McsProvided));
                Assert.Equal(token, controllers.Contains(AddressType.WebSocketVda));
                if (token)
                {
                    // A well-formed unexpired enrollment token reaches the enrollment package, and not the program's log.
                    var page = (VdaControllerPageViewModel)wizard.CurrentPage;
                    var jwt = EnrollmentToken();
                    page.AddressType = page.ComboOptions.Single(o => o.TypeOfAddress == AddressType.WebSocketVda);
                    page.Token = jwt;
                    // Next leaves the controller page, and WalkToFinish goes on from there to the
                    // install.
                    wizard.Next();
                    WalkToFinish(wizard);
                    Assert.Contains("ENROLLMENT_TOKEN=" + jwt, File.ReadAllText(Machine.MsiexecLog));
                    Assert.DoesNotContain(jwt, File.ReadAllText(Log.DefaultLogFilePath));
                }
            }
        }

        [Fact]
        public void OptionalComponentChosenIsStoredAndAddedToOrRemovedFromTheVda()
        {
            var wizard = StartVda();
            var page = wizard.NextTo<VdaOptionalComponentPageViewModel>();
            // The backup component is fetched once so the same instance is looked for in the
            // group.
            var backup = InstallationEnvironment.Manager.GetComponent<CtxBackupComponent>();

            Option(page, NonLocalizedResources.OptionalComponentVdaPage_CtxBackupDescription).IsSelected = true;
            Assert.True(InstallationEnvironment.UserPrefs.OptionalComponentCtxBackup);
            // Next applies the checkbox choice to the VDA group.
            wizard.Next();
            Assert.Contains(backup, VdaGroup().Components);

            // After Back, the page held in page is used again to clear the option.
            wizard.BackCommand.Execute(null);
            Option(page, NonLocalizedResources.OptionalComponentVdaPage_CtxBackupDescription).IsSelected = false;
            wizard.Next();
            Assert.False(InstallationEnvironment.UserPrefs.OptionalComponentCtxBackup);
            Assert.DoesNotContain(backup, VdaGroup().Components);
        }

        [Fact]
        public void InstalledUpgradeAgentStaysInTheVdaWhenTheEnvironmentResetsTheOptionalComponents()
        {
            // The listed product code makes the upgrade agent count as installed, so it must stay
            // in the group after Next, even though the environment resets the optional choices.
            Machine.OlderRelease = new[] { "{25C3B7AE-7002-4DA9-AD21-20E79792A33B}" };
            var wizard = StartVda();
            wizard.NextTo<VdaOptionalComponentPageViewModel>();
            wizard.Next();
            Assert.Contains(InstallationEnvironment.Manager.GetComponent<VdaUpgradeAgentComponent>(), VdaGroup().Components);
        }

        /// <summary>
        /// 70000 is above 65535 and abc is no number, so both are refused; 8080 is taken.
        /// </summary>
        [Theory]
        [InlineData("70000", false)]
        [InlineData("abc", false)]
        [InlineData("8080", true)]
        public void PortIsANumberFrom0To65535ThatReplacesTheHttpPortOfTheVda(string port, bool accepted)
        {
            var wizard = StartVda();
            var page = wizard.NextTo<PortPageViewModel>();

            if (accepted)
            {
                page.Port = port;
            }
            else
            {
                // A refused value throws from the setter, and Next stays off.
                Assert.Throws<MetaInstallerException>(() => page.Port = port);
            }

            Assert.Equal(accepted, page.NextButtonEnabled);
            // Next is tried in both cases but leaves the page only when the port was accepted.
            wizard.Next();
            var tcpPorts = page.VdaDataModel.ComponentGroups.Single(g => g.ComponentGroup is RdsComponentGroup).TcpPorts;
            // After a refusal the WCF port keeps its value of 80.
            Assert.Equal(accepted ? 8080 : 80, page.VdaDataModel.WcfPort);
            // An accepted port replaces 80 with 8080 in the RDS group's TCP ports instead of being
            // added beside it.
            Assert.Equal(accepted, tcpPorts.Contains("8080") && !tcpPorts.Contains("80"));
            Assert.Equal(accepted, !(wizard.CurrentPage is PortPageViewModel));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ControllerAddressIsAddedAndTestedAndAFailedTestAsksOnNext(bool listening)
        {
            // The listener's port becomes the VDA port, so the controller test connects to it;
            // disposing the listener first makes that test fail.
            using (var listener = new Listener(null))
            {
                var wizard = StartVda();
                wizard.NextTo<PortPageViewModel>().Port = listener.Port.ToString(CultureInfo.InvariantCulture);
                var page = wizard.NextTo<VdaControllerPageViewModel>();
                if (!listening)
                {
                    listener.Dispose();
                }

                page.CurrentServerAddr.Address = "10.0.0.5";
                Assert.False(page.AddCommand.CanExecute(page.CurrentServerAddr));
                page.CurrentServerAddr.Address = "LocalHost";
                page.AddCommand.Execute(page.CurrentServerAddr);
                var added = page.AddressesCollection.Single();
                // Adding starts a background test of the address, so Testing has to drop before
                // TestSuccess is read.
                Machine.Until(() => !added.Testing);
                Assert.Equal(listening, added.TestSuccess);

                // A false answer declines going on after a failed test, so the wizard stays on the
                // controller page.
                Machine.User.Answer = false;
                wizard.Next();
                Assert.Equal(!listening, Machine.User.Messages.Contains(PageStrings.ConfigureVdaPage_FailedToConnectToDeliveryController));
                Assert.Equal(listening, !(wizard.CurrentPage is VdaControllerPageViewModel));
                // The stored name is lower-cased: LocalHost becomes localhost.
                Assert.Equal("localhost", InstallationEnvironment.UserPrefs.ControllerNames);
                // Addresses added this way are stored as the registry-based entry type.
                Assert.Equal(AddressType.RegistryBasedEntry, ((VdaDataModel)page.BaseDataModel).VDAControllerAddressType);
            }
        }

        [Fact]
        public void ControllerGivenByAShortHostNameIsTestedAndNotTakenForEmpty()
        {
            var page = StartVda().NextTo<VdaControllerPageViewModel>();
            // A host name without dots, such as ddc1, is still tested; the assert passes as long
            // as its error is anything but the empty-address message.
            page.CurrentServerAddr.Address = "ddc1";
            page.AddCommand.Execute(page.CurrentServerAddr);
            var added = page.AddressesCollection.Single();
            Machine.Until(() => !added.Testing);
            Assert.NotEqual(string.Format(CultureInfo.CurrentCulture, Obrotro.MetaInstaller.Properties.Resources.TestAddressErrorAddressEmpty, "ddc1"), added.ErrorMessage);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ConfigureLaterAsksOnNextAndGoesOnOnlyOnYes(bool answer)
        {
            var wizard = StartVda();
            var page = wizard.NextTo<VdaControllerPageViewModel>();
            // Configure later turns Next on at once, but Next then asks whether to go on without a
            // controller.
            page.AddressType = page.ComboOptions.Single(o => o.TypeOfAddress == AddressType.ConfigureLater);
            Assert.True(page.NextButtonEnabled);

            Machine.User.Answer = answer;
            wizard.Next();
            Assert.Contains(PageStrings.ConfigureVdaPage_NoDeliveryControllerSpecified, Machine.User.Messages);
            // Only a yes answer moves the wizard off the controller page.
            Assert.Equal(answer, !ReferenceEquals(page, wizard.CurrentPage));
        }

        /// <summary>
        /// The proxy must be host:port, so empty and a bare host are refused, yet every value is
        /// stored as typed.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("proxy", false)]
        [InlineData("10.0.0.1:8080", true)]
        public void RendezvousProxyIsHostAndPortAndIsStoredInUserPrefs(string proxy, bool accepted)
        {
            var wizard = StartVda();
            var optional = wizard.NextTo<VdaOptionalComponentPageViewModel>();
            // Rendezvous has to be selected on the optional page for its page to follow the
            // controller page.
            Option(optional, NonLocalizedResources.OptionalComponentVdaPage_RendezvousV2Description).IsSelected = true;
            LeaveControllersForLater(wizard);
            var page = Assert.IsType<VdaRendezvousPageViewModel>(wizard.CurrentPage);

            page.Proxy = proxy;
            Assert.Equal(accepted, page.NextButtonEnabled);
            Assert.Equal(proxy, InstallationEnvironment.UserPrefs.RendezvousProxyConfig);
        }

        [Fact]
        public void FeaturesChosenReachTheDataModelAndTheFirewallPortsOfTheSummary()
        {
            var wizard = StartVda();
            LeaveControllersForLater(wizard);
            var page = wizard.NextTo<VdaFeaturesPageViewModel>();
            var audio = page.ListOfOptions.Single(o => o.FirewallName == PageStrings.ConfigureVdaPage_RealTimeAudioName);
            var screenSharing = page.ListOfOptions.Single(o => o.FirewallName == PageStrings.ConfigureVdaPage_ScreenSharingName);
            // Real-time audio sets ConfigureUdpPorts and joins the firewall options; clearing
            // screen sharing clears its ports.
            audio.IsSelected = true;
            screenSharing.IsSelected = false;
            var model = (VdaDataModel)page.BaseDataModel;
            Assert.True(model.ConfigureUdpPorts);
            Assert.False(model.ConfigureScreenSharingPorts);
            Assert.Contains(audio, page.BaseDataModel.FirewallOptions);

            var summary = wizard.NextTo<VdaSummaryPageViewModel>();
            Assert.True(summary.RebootNeeded);
            // The audio UDP range is listed; with screen sharing off 52525 is absent, while 1494
            // is still among the TCP ports.
            Assert.Contains("16500 - 16509", summary.UdpPorts);
            Assert.DoesNotContain("52525", summary.TcpPorts);
            Assert.Contains("1494", summary.TcpPorts);
            // The preference stores the address type plus one, so ConfigureLater is saved as its
            // enum value + 1.
            Assert.Equal((int)AddressType.ConfigureLater + 1, InstallationEnvironment.UserPrefs.ControllerAddressType);
        }

        [Fact]
        public void VdaWizardWalksFromTheEnvironmentToTheFinishPageInstallingThroughMsiexec()
        {
            // The list holds every page shown up to the summary in order, so adding or removing a
            // page changes it.
            var pages = WalkToFinish(StartVda());
            Assert.Equal(
                new[] { typeof(EnvironmentPageViewModel), typeof(ComponentPageViewModel), typeof(VdaOptionalComponentPageViewModel), typeof(PortPageViewModel), typeof(VdaControllerPageViewModel), typeof(VdaFeaturesPageViewModel), typeof(FirewallPageViewModel), typeof(VdaSummaryPageViewModel) },
                pages);
            Assert.Equal(InstallState.Installed, VdaGroup().InstallationStatus());
        }

        [Fact]
        public void RemotePCWizardWalksFromTheComponentsToTheFinishPageInstallingThroughMsiexec()
        {
            // The Remote PC wizard runs with the machine's product type set to WinNT for the using
            // block.
            using (Machine.ProductType("WinNT"))
            {
                var pages = WalkToFinish(Machine.StartWizard(ProductName.RemotePC, "VDA"));
                // Remote PC has no environment or optional page and puts the controller page
                // before the port page.
                Assert.Equal(
                    new[] { typeof(ComponentPageViewModel), typeof(VdaControllerPageViewModel), typeof(PortPageViewModel), typeof(VdaFeaturesPageViewModel), typeof(FirewallPageViewModel), typeof(VdaSummaryPageViewModel) },
                    pages);
                Assert.Equal(InstallState.Installed, InstallationEnvironment.Manager.ComponentGroups.OfType<RemotePCComponentGroup>().Single().InstallationStatus());
            }
        }

        [Fact]
        public void RemotePCTokenComponentIsTakenOutWhenTheAddressTypeChangesAfterNext()
        {
            using (Machine.ProductType("WinNT"))
            {
                var wizard = Machine.StartWizard(ProductName.RemotePC, "VDA");
                var page = wizard.NextTo<VdaControllerPageViewModel>();
                page.AddressType = page.ComboOptions.Single(o => o.TypeOfAddress == AddressType.WebSocketVda);
                page.Token = EnrollmentToken();
                // Next with the token type applies it to the Remote PC group; after Back,
                // switching to configure later and pressing Next must take the token component out
                // again.
                wizard.Next();
                wizard.BackCommand.Execute(null);
                page.AddressType = page.ComboOptions.Single(o => o.TypeOfAddress == AddressType.ConfigureLater);
                // Yes accepts the no-controller question, so Next goes through.
                Machine.User.Answer = true;
                wizard.Next();
                var remotePC = InstallationEnvironment.Manager.ComponentGroups.OfType<RemotePCComponentGroup>().Single();
                Assert.DoesNotContain(InstallationEnvironment.Manager.GetComponent<WebSocketTokenComponent>(), remotePC.Components);
            }
        }

        /// <summary>
        /// Starts the VDA wizard as a new run does: the optional-components page keeps the last environment in a static.
        /// </summary>
        private static MainWindowViewModel StartVda()
        {
            // Reflection sets the non-public static PreviouslySelectedEnvMode to null; without
            // this, an environment from an earlier test would carry over.
            typeof(VdaOptionalComponentPageViewModel).GetProperty("PreviouslySelectedEnvMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return Machine.StartWizard(ProductName.Vda, "VDA");
        }

        /// <summary>
        /// A well-formed enrollment token that expires in an hour.
        /// </summary>
        private static string EnrollmentToken()
        {
            // exp is in Unix seconds, one hour ahead, so the token is unexpired while the test
            // runs.
            var exp = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
            // Each part is base64url without padding ('+' to '-', '/' to '_', trailing '=' cut),
            // so {"alg":"RS256"} becomes eyJhbGciOiJSUzI1NiJ9; the third part is the literal text
            // signature.
            return string.Join(".", new[] { "{\"alg\":\"RS256\"}", "{\"exp\":" + exp + ",\"jti\":\"" + Guid.NewGuid() + "\"}", "signature" }
                .Select(part => Convert.ToBase64String(Encoding.UTF8.GetBytes(part)).TrimEnd('=').Replace('+', '-').Replace('/', '_')));
        }

        private static IInstallableComponentGroup VdaGroup()
        {
            // Exactly one RDS group is expected in the manager; Single fails otherwise.
            return InstallationEnvironment.Manager.ComponentGroups.OfType<RdsComponentGroup>().Single();
        }

        private static OptionViewModel Option(OptionalComponentPageViewModel page, string title)
        {
            return page.ListOfOptions.Single(o => o.Title == title);
        }

        private static void LeaveControllersForLater(MainWindowViewModel wizard)
        {
            var page = wizard.NextTo<VdaControllerPageViewModel>();
            // Next here asks about the missing controller, and whether the wizard moves on depends
            // on Machine.User.Answer as the caller left it.
            page.AddressType = page.ComboOptions.Single(o => o.TypeOfAddress == AddressType.ConfigureLater);
            wizard.Next();
        }

        /// <summary>
        /// Goes on through the wizard (controllers configured later) to the summary, installs, and waits for the finish page;
        /// returns the pages shown up to the summary.
        /// </summary>
        private static List<Type> WalkToFinish(MainWindowViewModel wizard)
        {
            var pages = new List<Type>();
            // The cap of 15 pages stops the loop if the summary is never reached, for example when
            // Next is refused and the same page repeats.
            while (!(wizard.CurrentPage is SummaryPageViewModel) && pages.Count < 15)
            {
                pages.Add(wizard.CurrentPage.GetType());
                // The controller page is left for later, so no controller has to be given on the
                // way to the summary.
                if (wizard.CurrentPage is VdaControllerPageViewModel)
                {
                    LeaveControllersForLater(wizard);
                }
                else
                {
                    wizard.Next();
                }
            }

            // The summary is added last, and NextTo then installs and reaches the finish page.
            pages.Add(wizard.CurrentPage.GetType());
            wizard.NextTo<FinishedPageViewModel>();
            return pages;
        }
    }
}

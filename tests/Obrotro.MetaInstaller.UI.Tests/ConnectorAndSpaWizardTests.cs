/*
 * Drives the installer wizard's view models through two products. For the Connector, the
 * controller page is tested against a local listener. The SPA wizard is walked once with its SQL
 * Server Express option and once without it. Each test starts a wizard through Machine and moves
 * between pages with NextTo, Next and BackCommand. Background page work is awaited with
 * Machine.Until before any result is asserted. Where a walk reaches a finish page, the text of
 * Machine.MsiexecLog is checked for the packages and properties that were passed.
 */
namespace Obrotro.MetaInstaller.UI.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using Obrotro.MetaInstaller.UI.DataModels;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Connector.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.SPA.ViewModels;
    using Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Xunit;

    public class ConnectorAndSpaWizardTests
    {
        /// <summary>
        /// The certificate of the Connector that a test opens on 127.0.0.1 (self-signed for 127.0.0.1 with openssl, key
        /// password "x"); the machine trusts it while the Connector runs, as the X.509 page asks of a real one.
        /// </summary>
        private const string Pfx = "MIIFxwIBAzCCBY0GCSqGSIb3DQEHAaCCBX4EggV6MIIFdjCCAnUGCSqGSIb3DQEHAaCCAmYEggJiMIICXjCCAloGCyqGSIb3DQEMCgEDoIICIjCCAh4GCiqGSIb3DQEJFgGgggIOBIICCjCCAgYwggFvoAMCAQICFFX4iFa/XK7Z057fkIW1spZNB8AOMA0GCSqGSIb3DQEBCwUAMBQxEjAQBgNVBAMMCTEyNy4wLjAuMTAgFw0yNjEyMTAxNzExMjVaGA8yMTI2MTExNjE3MTEyNVowFDESMBAGA1UEAwwJMTI3LjAuMC4xMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDOQWqYyoVuWQ4r2dgb/CckQsXJHh+oM6DRKqRj2bwD0WpKE3iGCN4fv5XakPp00QiTzLEvITqpP/wpgYVr7UHtcs0SwXK6QdxL6RoEKQxa6QL+9C3j5JZnnA9lELClIsfUpZjZYuV4x/2IGrGBVj8YUKJIK7kJtyJKFjEG0Z627wIDAQABo1MwUTAdBgNVHQ4EFgQUnMNi2xKQJNP2sOMXdOXMv6XVWCYwHwYDVR0jBBgwFoAUnMNi2xKQJNP2sOMXdOXMv6XVWCYwDwYDVR0TAQH/BAUwAwEB/zANBgkqhkiG9w0BAQsFAAOBgQBhAPyj6apdOMosPXoW4NjyMUXxL/lXwDQXkvGHC7tw9utVz/77VFHkAY6SFh1DLW9X60ShELXGwHwZVt4n4jg/UQL281npZy8lhZmb101usmQ5VAdzywxhR137VhiVwc4YiHnZo0MDlLw96SwWelTTo0RDWbKAtHBxNXMp7vUnSTElMCMGCSqGSIb3DQEJFTEWBBT+855vSntKY3gvxkcIggyoSO1h7TCCAvkGCSqGSIb3DQEHAaCCAuoEggLmMIIC4jCCAt4GCyqGSIb3DQEMCgECoIICpjCCAqIwHAYKKoZIhvcNAQwBAzAOBAjfqBUpkz2Y0QICCAAEggKA6c4cQpLX+gqFREbwwzUQK/+ao+CHR3PE+o7PtHYW3zOlNFN1kIN2hWLBn1wCSfPyRbo4Xj9dFigJwhe66z1nE0pt1m+bqPbAlGUxV+jwFllldZmpV2Hb8IdKAQJnMSn6qTAdlP/CiPStJgGMmpsgkwqJA79ZYXetHC8RvOGkGV76/jeH7gryvULMwT9B9gXjXJ4u/UlnXrpQEg8QAUxL0qzD/9GfYRKxy9c5uyfwr7Y19IYfOyx7saZh6XuiOFx1xaNogT7al702dw2YxLfZLH3ttqbk3jjvr4cRWhWX08rojcC+jaXnByL0GTS4/SMKIixY2Sd9pS0TRb6dwROpUfeyLvtqEytLcmdg+s0SE3nvCTV+yU5ogXOOKEuX/IC82aLN1iGpfZQSzw1BcVBFA8uwRR7dalwwXhNCVDG5ASQdY+1Tc2L6mdnhelCo2kOi4zD8Geo1XUNzNKWBTSGPL9K3MiLzPZYGJKmB+w6kHjL1aYpu6sTvhkg/tS2OQciQ4MurMFqF6MH++V1Y9zCZm4TyPrBOSILeHJVtVHp0xs0YXQqi03P/tYSU9RzKq0jhHWcFNZFn+tGI8tPfK/9JlA6/Loe0FKsM6bml4cEUzLzMSIVL8navo78vAdWBbs3edqGtzRIFSj5Jv8HGyfq1r5HHqLoVALGO9P7cp0rOYaDb7vhMu8plJl3q+8ipTZmrPQOZ3mkPcJS0dHvKqU9ic0jT7kxSFsGC/bwPxX8xUxEc2LcL94/eGYLMoSr1AJ5QDMvIZNvCQ2MEtB4JSiaO0VB3RDy77JVCmMgQ3lRAUmNHWJW9XqHcNHp6obO3NkYCtpnMIGFvBtxj5sE+z3jorjElMCMGCSqGSIb3DQEJFTEWBBT+855vSntKY3gvxkcIggyoSO1h7TAxMCEwCQYFKw4DAhoFAAQUi/bheAMRfrR5mbpjg5BG86Xqd5EECOzGxV/eX6kHAgIIAA==";

        /// <summary>
        /// Adds one controller whose HTTPS ping succeeds, checks that the same controller is
        /// refused a second time, and then expects the install command to carry that controller and
        /// the listener's port.
        /// </summary>
        [Fact]
        public void ConnectorWalksToTheFinishPageWithAControllerThatAnswersItsHttpsPing()
        {
            // The listener answers "200 OK" and presents the Pfx certificate, opened with its
            // password. The using block keeps it open for the whole walk, including the finish
            // page.
            using (var controller = new Listener("200 OK", new X509Certificate2(Convert.FromBase64String(Pfx), "x")))
            {
                var wizard = Machine.StartWizard(ProductName.Connector, "CONNECTOR");
                wizard.NextTo<ConnectorX509PageViewModel>();
                var page = wizard.NextTo<ConnectorControllerPageViewModel>();
                // No controller is in the list yet, so Next must be disabled; after the one
                // successful add below it must be enabled.
                Assert.False(page.NextButtonEnabled);

                ((ConnectorDataModel)page.BaseDataModel).DeliveryControllerPort = controller.Port;
                // The spaces around the address check that the entry is trimmed: the request and
                // the CONTROLLERS property both see plain 127.0.0.1.
                page.CurrentRegistryBasedAddress.Address = " 127.0.0.1 ";
                page.AddCommand.Execute(null);
                // The entry is tested in the background, so the test waits until the list holds
                // one entry before reading that entry's result.
                Machine.Until(() => page.RegistryBasedAddresses.Count == 1);
                Assert.True(page.RegistryBasedAddresses[0].TestOnAddSuccess);
                // The listener records the request line it received: a GET to a fixed ping path
                // over HTTP/1.1.
                Assert.Equal("GET /Obrotro/Trust/ObrotroOnPremises/Ping HTTP/1.1", controller.Request);
                Assert.True(page.NextButtonEnabled);

                // The same controller again is refused.
                page.CurrentRegistryBasedAddress.Address = "127.0.0.1";
                // An address already in the list can't be added again, even though the first entry
                // was typed with spaces around it.
                Assert.False(page.AddCommand.CanExecute(null));
                // The field is cleared before Next, leaving only the one added controller on the
                // page.
                page.CurrentRegistryBasedAddress.Address = string.Empty;

                wizard.NextTo<FinishedPageViewModel>();
                var msiexec = File.ReadAllText(Machine.MsiexecLog);
                // The log must name the Connector package and pass the added controller and the
                // listener's actual port as properties.
                Assert.Contains("Connector_x64.msi", msiexec);
                Assert.Contains("CONTROLLERS=127.0.0.1 ", msiexec);
                Assert.Contains("CONTROLLER_PORT=" + controller.Port, msiexec);
            }
        }

        /// <summary>
        /// Both cases run against a freshly freed port. A well-formed address fails with no
        /// message, while a malformed one fails with the page's invalid-entry text.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1", false)]
        [InlineData("not a host!", true)]
        public void ConnectorControllerTestFailsWhereNoConnectorAnswers(string address, bool invalidEntry)
        {
            var wizard = Machine.StartWizard(ProductName.Connector, "CONNECTOR");
            var page = wizard.Page<ConnectorControllerPageViewModel>();
            // The listener is opened only to take a free port and is closed at once, so nothing is
            // listening when the test runs.
            using (var closed = new Listener(null))
            {
                ((ConnectorDataModel)page.BaseDataModel).DeliveryControllerPort = closed.Port;
            }

            var entry = page.CurrentRegistryBasedAddress;
            entry.Address = address;
            // TestCommand takes the entry itself as its parameter; Testing is awaited to go false
            // before TestSuccess and ErrorMessage are read.
            page.TestCommand.Execute(entry);
            Machine.Until(() => !entry.Testing);

            Assert.False(entry.TestSuccess);
            // A failed connection leaves ErrorMessage empty; only an address that fails the format
            // check gets ControllerPage_InvalidEntry.
            Assert.Equal(invalidEntry ? PageStrings.ControllerPage_InvalidEntry : string.Empty, entry.ErrorMessage);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SpaWalksToTheFinishPageInstallingSqlExpressOnlyWhenItsOptionIsChosen(bool sqlExpress)
        {
            var wizard = Machine.StartWizard(ProductName.SPA, "SPA");
            // The optional-component page has exactly one option, and it starts selected together
            // with UserPrefs.InstallSqlServer.
            var option = wizard.NextTo<SPAOptionalComponentPageViewModel>().ListOfOptions.Single();
            Assert.True(option.IsSelected && InstallationEnvironment.UserPrefs.InstallSqlServer);
            // Going forward and back again checks that the option still drives the preference
            // after the page is returned to.
            wizard.Next();
            wizard.BackCommand.Execute(null);
            option.IsSelected = sqlExpress;
            Assert.Equal(sqlExpress, InstallationEnvironment.UserPrefs.InstallSqlServer);

            wizard.NextTo<SPASummaryPageViewModel>();
            // The SPA broker group contains the SQL Express component once when it was chosen and
            // not at all otherwise.
            var broker = InstallationEnvironment.AvailableInstallationGroups.Single(group => group is Obrotro.MetaInstaller.SPA.ComponentGroups.SPABrokerComponentGroup);
            Assert.Equal(sqlExpress ? 1 : 0, broker.Components.Count(component => component is Obrotro.MetaInstaller.Prerequisites.SqlExpressComponent));
            var finished = wizard.NextTo<SPAFinishedPageViewModel>();
            // The finish page offers launching the admin console, and that option is already
            // switched on.
            Assert.True(finished.LaunchSPAAdminConsoleEnabled && finished.LaunchSPAAdminConsole);
            var msiexec = File.ReadAllText(Machine.MsiexecLog);
            Assert.Contains("SecurePrivateAccess_x64.msi", msiexec);
            // The SQL Express package is expected in the msiexec log exactly when the option was
            // kept.
            Assert.Equal(sqlExpress, msiexec.Contains("SQLEXPR_x64.msi"));
        }
    }
}

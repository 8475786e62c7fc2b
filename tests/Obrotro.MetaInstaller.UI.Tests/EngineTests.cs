/*
 * Tests the installation engine and its core helpers without going through the wizard pages. The
 * areas covered are DoAction on the Server product's Delivery Controller group and installed state
 * read from uninstall and upgrade-code registry keys. They also include path validation,
 * controller address tests against a local listener, and the Encrypt/Decrypt round trip.
 * InstallController starts the Server product through Machine, sets the exit code msiexec runs end
 * with, and puts a Steps object in Manager.UI. Every report the engine makes to the progress page
 * is therefore kept as a string, in the order it arrived.
 */
namespace Obrotro.MetaInstaller.UI.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.Win32;
    using Obrotro.MetaInstaller.Exceptions;
    using Obrotro.MetaInstaller.Server.ComponentGroups;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Xunit;

    public class EngineTests
    {
        /// <summary>
        /// The SQL Express prerequisite runs first and outside any group, so its start line ends in
        /// "in " with no group name. The three group components follow in order, then the group
        /// completion, then "all".
        /// </summary>
        [Fact]
        public void DoActionInstallsThePrerequisitesFirstAndReportsEveryStep()
        {
            // A null exit code removes the environment variable, so no msiexec run is made to
            // fail.
            var steps = InstallController(null);

            Assert.Equal(InstallResult.Success, steps.Result);
            Assert.Equal(
                new[]
                {
                    "start Microsoft SQL Server Express in ", "done Microsoft SQL Server Express",
                    "start Obrotro Delivery Controller in Delivery Controller", "done Obrotro Delivery Controller",
                    "start Obrotro Monitoring Service in Delivery Controller", "done Obrotro Monitoring Service",
                    "start Obrotro Telemetry Service in Delivery Controller", "done Obrotro Telemetry Service",
                    "group Delivery Controller", "all"
                },
                steps);
            // The first logged msiexec command is the SQL Express package, which matches the
            // reported order.
            Assert.Contains(@"SQLEXPR_x64.msi", File.ReadAllLines(Machine.MsiexecLog)[0]);
            Assert.Equal(InstallState.Installed, steps.Group.InstallationStatus(true));
        }

        [Fact]
        public void DoActionStopsAtAFailingPackageAndRecordsWhy()
        {
            // With exit code 1603 the first package fails. No later component starts, and neither
            // the group completion nor "all" is reported.
            var steps = InstallController("1603");

            Assert.Equal(InstallResult.Failure, steps.Result);
            Assert.Equal(new[] { "start Microsoft SQL Server Express in ", "failed Microsoft SQL Server Express" }, steps);
            Assert.IsType<ComponentInstallException>(steps.Error);
            // The same exception object that made DoAction fail is stored as the install context's
            // UI error.
            Assert.Same(steps.Error, InstallationEnvironment.Manager.InstallContext.UI.Error);
            Assert.Equal(InstallState.NotInstalled, steps.Group.InstallationStatus(true));
        }

        /// <summary>
        /// There are four registry setups. With no uninstall key the state is NotInstalled. The
        /// media's own product code with a version gives Installed, and the same key without
        /// DisplayVersion gives Corrupt. A different product code tied to the upgrade code with an
        /// older version gives Upgradeable.
        /// </summary>
        [Theory]
        [InlineData(null, null, InstallState.NotInstalled)]
        [InlineData("media", "7.41.3100.0", InstallState.Installed)]
        [InlineData("media", null, InstallState.Corrupt)]
        [InlineData("older", "7.15.8000.0", InstallState.Upgradeable)]
        public void InstallStateIsReadFromTheProductRegistration(string productCode, string version, InstallState expected)
        {
            Machine.Start(ProductName.Server);
            var group = InstallationEnvironment.Manager.ComponentGroups.OfType<ManagementConsoleComponentGroup>().Single();
            var studio = group.Components.OfType<InstallableComponent>().Single();
            if (productCode == "older")
            {
                // An older release has its own product code; Windows Installer indexes it under the shared upgrade code
                // (packed: {A1B2C3D4-E5F6-0718-293A-4B5C6D7E8F90} under {6903EEAF-F8FD-4E36-A099-767680B8A948}).
                productCode = "{A1B2C3D4-E5F6-0718-293A-4B5C6D7E8F90}";
                using (var index = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\Installer\UpgradeCodes\FAEE3096DF8F63E40A996767088B9A84"))
                {
                    // The product is listed as a value name under the upgrade-code key, with empty
                    // data.
                    index.SetValue("4D3C2B1A6F5E817092A3B4C5D6E7F809", string.Empty);
                }
            }
            else if (productCode == "media")
            {
                productCode = studio.ProductCode;
            }

            if (productCode != null)
            {
                // The uninstall key is named after the product code and holds the component's
                // display name. DisplayVersion is written only when a version is given, and its
                // absence is what makes the media case Corrupt.
                using (var key = Registry.LocalMachine.CreateSubKey(Machine.UninstallKey + "\\" + productCode))
                {
                    key.SetValue("DisplayName", studio.Name);
                    if (version != null)
                    {
                        key.SetValue("DisplayVersion", version);
                    }
                }
            }

            Assert.Equal(expected, group.InstallationStatus(true));
            // AlreadyInstalled holds only in the Installed case, while AVersionIsInstalled holds
            // whenever any uninstall key was written, including the Corrupt and older cases.
            Assert.Equal(expected == InstallState.Installed, studio.AlreadyInstalled);
            Assert.Equal(productCode != null, studio.AVersionIsInstalled);
        }

        /// <summary>
        /// ValidatePath reports a bad path by throwing, which Record.Exception captures. The "|" in
        /// the second folder is a character Windows paths can't contain.
        /// </summary>
        [Theory]
        [InlineData(@"C:\Program Files\Obrotro", true)]
        [InlineData(@"C:\Obrotro\a|b", false)]
        public void ValidatePathAcceptsOnlyALocalFolderWindowsCanInstallTo(string path, bool valid)
        {
            var error = Record.Exception(() => CoreUtilities.ValidatePath(path, false));
            Assert.Equal(valid, error == null);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AddressTestConnectsToTheControllerPort(bool listening)
        {
            using (var listener = new Listener(null))
            {
                var port = listener.Port;
                // When no one should be listening, the listener is closed before the test, so its
                // port is known but refuses connections.
                if (!listening)
                {
                    listener.Dispose();
                }

                var expected = listening ? CoreUtilities.TestAddressResult.Success : CoreUtilities.TestAddressResult.AddressFailure;
                string message;
                // A connection that is accepted gives Success with an empty message; a refused one
                // gives AddressFailure and a non-empty message.
                Assert.Equal(expected, CoreUtilities.TestAddressWcf("127.0.0.1", port, out message, true));
                Assert.Equal(listening, message.Length == 0);

                string controller;
                CoreUtilities.TestAddressResult result;
                // ValidateAddress splits host:port, returns the host alone in controller and the
                // connection outcome in result. It returns true in both cases because the address
                // itself is well formed.
                Assert.True(CoreUtilities.ValidateAddress("127.0.0.1:" + port, out message, out controller, out result, true));
                Assert.Equal("127.0.0.1", controller);
                Assert.Equal(expected, result);
            }
        }

        [Fact]
        public void EncryptedSecretDecryptsToItself()
        {
            // The round trip keeps spaces and the semicolon, and no plain text shows in the
            // encrypted form. Three arbitrary bytes, which aren't a value Encrypt produced,
            // decrypt to an empty string rather than throwing.
            var encrypted = CoreUtilities.Encrypt("S3cret pass;word");
            Assert.DoesNotContain("S3cret", encrypted);
            Assert.Equal("S3cret pass;word", CoreUtilities.Decrypt(encrypted));
            Assert.Equal(string.Empty, CoreUtilities.Decrypt(Convert.ToBase64String(new byte[] { 1, 2, 3 })));
        }

        /// <summary>
        /// Installs the Delivery Controller group of the Server product with a local SQL Server Express, as the progress
        /// page has the engine do it (msiexec exiting with <paramref name="msiexecExitCode"/>), and records what the engine reported.
        /// </summary>
        private static Steps InstallController(string msiexecExitCode)
        {
            Machine.Start(ProductName.Server);
            Environment.SetEnvironmentVariable("MSIEXEC_STANDIN_EXITCODE", msiexecExitCode);
            // Asking for SQL Server puts the Express prerequisite in front of the group's own
            // components.
            InstallationEnvironment.UserPrefs.InstallSqlServer = true;
            var steps = new Steps();
            steps.Group = InstallationEnvironment.Manager.ComponentGroups.OfType<BrokerServicesComponentGroup>().Single();
            // Steps must be set as the UI before DoAction so that every report reaches it.
            InstallationEnvironment.Manager.UI = steps;
            steps.Result = InstallationEnvironment.Manager.DoAction(new[] { steps.Group });
            return steps;
        }

        /// <summary>
        /// What the engine reports to the progress page, in order.
        /// </summary>
        private sealed class Steps : List<string>, IInstallationUI
        {
            public IInstallableComponentGroup Group { get; set; }

            public InstallResult Result { get; set; }

            public Exception Error { get; set; }

            public IInstallableComponentGroup CurrentComponentGroup { get; set; }

            public IInstallableComponent CurrentComponent { get; set; }

            public GroupAction CurrentComponentGroupAction { get; set; }

            public bool Canceled { get; set; }

            public double EstimatedTotalTime { get; set; }

            public double EstimatedElapsedTime { get; set; }

            public string CurrentStateDescription { get; set; }

            /// <summary>
            /// This only adds up time and records no line, so timing never shows in the recorded
            /// order.
            /// </summary>
            public void RecordComponentStepsDone(double seconds)
            {
                EstimatedElapsedTime += seconds;
            }

            public void ActionStarted()
            {
                // Prerequisites run with no current group, which leaves nothing after "in" in
                // their start line.
                Add("start " + CurrentComponent.Name + " in " + (CurrentComponentGroup == null ? string.Empty : CurrentComponentGroup.Name));
            }

            public void ActionFinished()
            {
                Add("done " + CurrentComponent.Name);
            }

            public void AllGroupActionsFinished()
            {
                // This uses only the group name and is recorded once, after the group's last
                // component.
                Add("group " + CurrentComponentGroup.Name);
            }

            public void ActionFailed()
            {
                Add("failed " + CurrentComponent.Name);
            }

            public void AllActionsFinished()
            {
                Add("all");
            }
        }
    }
}

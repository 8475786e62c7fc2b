/*
 * Writes and deletes the product's own uninstall entry under HKEY_LOCAL_MACHINE, keyed by the
 * product's Programs and Features name. The base class is given that name and the product's setup
 * exe file name. Install, Reconfigure and Repair all write the same values, and Remove deletes the
 * key tree. Access, security and I/O failures on the registry become nonfatal errors on the
 * context instead of stopping the run. Both Install and Remove end by resetting detection, so the
 * next query reads the changed machine state.
 */
namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using Microsoft.Win32;

    /// <summary>
    /// The product's own entry in Programs and Features (not a Windows Installer package): it says which version of
    /// the product is installed, and running it opens the setup's maintenance dialog.
    /// </summary>
    public class MetaInstallerComponent : InstallableComponent
    {
        /// <summary>
        /// Uses the manager's own product, so the entry is the one for the product this installer
        /// runs.
        /// </summary>
        public MetaInstallerComponent(InstallationManager manager)
            : this(manager, manager.ProductName)
        {
        }

        protected MetaInstallerComponent(InstallationManager manager, ProductName product)
            : base(manager, product.MetaInstallerArpName, MetaInstallerApplication.SetupExeName(product), null, null)
        {
            this.Product = product;
        }

        /// <summary>
        /// Gets the product whose entry this is.
        /// </summary>
        protected ProductName Product { get; private set; }

        /// <summary>
        /// Gets the entry's key, relative to HKEY_LOCAL_MACHINE.
        /// </summary>
        protected string ArpKeyPath
        {
            // The key name matches what RegistrationKeys returns, so detection and writing use the
            // same entry.
            get { return WindowsInstaller.UninstallKey + "\\" + this.Product.MetaInstallerArpName; }
        }

        /// <summary>
        /// Writing the entry depends on nothing on the machine, so this returns true without any
        /// checks.
        /// </summary>
        public override bool CanInstallOnThisMachine()
        {
            return true;
        }

        /// <summary>
        /// Writes the entry for the version on this media.
        /// </summary>
        public override void Install(InstallationContext context)
        {
            try
            {
                // CreateSubKey opens the key when it already exists, so a rerun overwrites the
                // values instead of failing.
                using (var key = Registry.LocalMachine.CreateSubKey(this.ArpKeyPath))
                {
                    key.SetValue("DisplayName", this.Name);
                    key.SetValue("DisplayVersion", this.Version);
                    key.SetValue("Publisher", "Obrotro");
                    key.SetValue("DisplayIcon", this.FullPackagePath);
                    key.SetValue("InstallSource", InstallationEnvironment.CDRoot);
                    // Quoting keeps a path that contains spaces as one command when Programs and
                    // Features runs it.
                    key.SetValue("UninstallString", "\"" + this.FullPackagePath + "\"");
                }

                Log.TraceMsg("Registered {0} {1} in Programs and Features.", this.Name, this.Version);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is System.IO.IOException)
            {
                // The product is installed; only its entry in Programs and Features is missing.
                context.RecordNonfatalError(this.Failure(
                    string.Format(CultureInfo.CurrentCulture, "{0} could not be registered in Programs and Features: {1}", this.Name, ex.Message),
                    0,
                    ex.ToString(),
                    null));
            }
            finally
            {
                // Runs on success and on failure, so cached detection results never describe the
                // registry as it was before the write.
                this.ResetDetection();
            }
        }

        public override void Reconfigure(InstallationContext context)
        {
            // Reconfiguring only rewrites the entry with the version on this media.
            this.Install(context);
        }

        public override void Repair(InstallationContext context)
        {
            this.Install(context);
        }

        /// <summary>
        /// Deletes the entry.
        /// </summary>
        public override void Remove(InstallationContext context)
        {
            try
            {
                // The false argument makes a missing key no error, so removing an entry that is
                // already absent succeeds.
                Registry.LocalMachine.DeleteSubKeyTree(this.ArpKeyPath, false);
                Log.TraceMsg("Removed {0} from Programs and Features.", this.Name);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is System.IO.IOException)
            {
                var error = this.Failure(
                    string.Format(CultureInfo.CurrentCulture, "{0} could not be removed from Programs and Features: {1}", this.Name, ex.Message),
                    0,
                    ex.ToString(),
                    null);
                // Without a context there is nowhere to record the error, so it is thrown instead.
                if (context != null)
                {
                    context.RecordNonfatalError(error);
                }
                else
                {
                    throw error;
                }
            }
            finally
            {
                this.ResetDetection();
            }
        }

        protected override IEnumerable<string> RegistrationKeys()
        {
            yield return this.Product.MetaInstallerArpName;
        }
    }
}

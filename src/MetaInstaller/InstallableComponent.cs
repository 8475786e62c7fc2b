namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Obrotro.MetaInstaller.Exceptions;

    /// <summary>
    /// A Windows Installer package on the media: where it is, the product it registers, whether (and which version
    /// of) that product is installed, and how to install, reconfigure, repair or remove it with msiexec.
    /// </summary>
    public class InstallableComponent : IInstallableComponent
    {
        private readonly Func<InstallerUserPrefs, bool> _requestedBy;
        private readonly Action<InstallerUserPrefs, IDictionary<string, string>> _addProperties;
        /// <summary>
        /// Guards _registration, which detection can read and reset from different threads.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly string _packagePath;
        /// <summary>
        /// Null until the registration has been read, and again after ResetDetection.
        /// </summary>
        private Registration _registration;

        /// <param name="manager">The product's manager.</param>
        /// <param name="name">The product name (also the name Windows Installer registers).</param>
        /// <param name="packagePath">The package, relative to the media root.</param>
        /// <param name="productCode">The product code of the package on the media.</param>
        /// <param name="upgradeCode">The upgrade code shared by every version of the product.</param>
        /// <param name="requestedBy">Whether the user's preferences ask for the component (null: always).</param>
        /// <param name="addProperties">Adds the msiexec properties that carry the user's choices (null: none).</param>
        public InstallableComponent(
            InstallationManager manager,
            string name,
            string packagePath,
            string productCode,
            string upgradeCode,
            Func<InstallerUserPrefs, bool> requestedBy = null,
            Action<InstallerUserPrefs, IDictionary<string, string>> addProperties = null)
        {
            this.Name = name;
            this._packagePath = packagePath;
            this.ProductCode = productCode;
            this.UpgradeCode = upgradeCode;
            this._requestedBy = requestedBy;
            this._addProperties = addProperties;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Gets the package, relative to the media root (<see cref="InstallationEnvironment.CDRoot"/>).
        /// </summary>
        public virtual string PackagePath
        {
            get { return this._packagePath; }
        }

        /// <summary>
        /// Gets the full path of the package on the media.
        /// </summary>
        public string FullPackagePath
        {
            // Path.Combine gives PackagePath unchanged when it is already absolute.
            get { return Path.Combine(InstallationEnvironment.CDRoot, this.PackagePath); }
        }

        public string ProductCode { get; private set; }

        public string UpgradeCode { get; private set; }

        /// <summary>
        /// Gets the version of the package on the media.
        /// </summary>
        public virtual string Version
        {
            get { return InstallationManager.ReleaseVersion; }
        }

        public virtual bool IsPrerequisite
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the user's preferences ask for the component (SQL Server Express only when
        /// the user chose it, ...). Components that are not requested are left alone by an install run.
        /// </summary>
        public virtual bool IsRequested
        {
            get
            {
                var prefs = InstallationEnvironment.UserPrefs;
                // Without a requestedBy delegate the component is always requested; with one, it
                // is not requested while there are no preferences.
                return this._requestedBy == null || (prefs != null && this._requestedBy(prefs));
            }
        }

        /// <summary>
        /// Gets a value indicating whether a failure of the component stops the run; a failure of an optional
        /// component is recorded as a non-fatal error instead.
        /// </summary>
        public virtual bool FailureIsFatal
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the estimated time the component takes to install, in seconds.
        /// </summary>
        public virtual int EstimatedInstallSeconds
        {
            get { return 60; }
        }

        public bool PerformsRemoval
        {
            get { return InstallationManager.IsRemoval(InstallationEnvironment.InstallationMode); }
        }

        public bool AVersionIsInstalled
        {
            get { return this.Detect(false).Exists; }
        }

        public bool AlreadyInstalled
        {
            // Upgradeable, Corrupt and NotInstalled all count as not installed.
            get { return this.InstallationStatus() == InstallState.Installed; }
        }

        /// <summary>
        /// Gets the release of the installed version (<see cref="ProductVersion.None"/> when none is installed).
        /// </summary>
        public ProductVersion InstalledProductVersion
        {
            get
            {
                var registration = this.Detect(false);
                if (!registration.Exists)
                {
                    return ProductVersion.None;
                }

                // A registration without a readable version is taken as an unknown older release.
                return registration.Version == null
                    ? ProductVersion.UnknownOlder
                    : InstallationManager.ReleaseOf(registration.Version, new MsiVersion(this.Version));
            }
        }

        /// <summary>
        /// Gets the installed version, or null when none (or an unreadable one) is installed.
        /// </summary>
        public MsiVersion InstalledVersion
        {
            get { return this.Detect(false).Version; }
        }

        public virtual bool CanInstallOnThisMachine()
        {
            return OsRules.IsSupportedOs;
        }

        /// <summary>
        /// Gets what is installed of the component.
        /// </summary>
        /// <param name="refresh">True to read the registration again instead of using what was read before.</param>
        public InstallState InstallationStatus(bool refresh = false)
        {
            var registration = this.Detect(refresh);
            if (!registration.Exists)
            {
                return InstallState.NotInstalled;
            }

            if (registration.Version == null)
            {
                return InstallState.Corrupt;
            }

            return registration.Version < new MsiVersion(this.Version) ? InstallState.Upgradeable : InstallState.Installed;
        }

        /// <summary>
        /// Installs the package (upgrading an older version) with the properties of the user's choices.
        /// </summary>
        public virtual void Install(InstallationContext context)
        {
            var arguments = new StringBuilder();
            arguments.Append("/i ").Append(Quote(this.FullPackagePath));
            this.RunWindowsInstaller(arguments, context, this.GetInstallProperties());
        }

        /// <summary>
        /// Runs the installed package again with the properties of the user's current choices.
        /// </summary>
        public virtual void Reconfigure(InstallationContext context)
        {
            var properties = this.GetInstallProperties();
            // Set after the user's properties, so these two values always win. Windows Installer
            // flags: o replaces missing or older files, m and u rewrite machine and user registry
            // data, s recreates shortcuts.
            properties["REINSTALL"] = "ALL";
            properties["REINSTALLMODE"] = "omus";
            var arguments = new StringBuilder();
            arguments.Append("/i ").Append(Quote(this.FullPackagePath));
            this.RunWindowsInstaller(arguments, context, properties);
        }

        /// <summary>
        /// Repairs the installed product.
        /// </summary>
        public virtual void Repair(InstallationContext context)
        {
            // Reads the registrations afresh instead of using the cached detection.
            foreach (var productCode in this.InstalledProductCodes())
            {
                var arguments = new StringBuilder();
                arguments.Append("/fomus ").Append(productCode);
                this.RunWindowsInstaller(arguments, context, new Dictionary<string, string>());
            }
        }

        /// <summary>
        /// Removes every installed version of the product.
        /// </summary>
        public virtual void Remove(InstallationContext context)
        {
            foreach (var productCode in this.InstalledProductCodes())
            {
                var arguments = new StringBuilder();
                // Every registered version is removed in turn; detection is reset after each run.
                arguments.Append("/x ").Append(productCode);
                this.RunWindowsInstaller(arguments, context, new Dictionary<string, string>());
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Adds the msiexec properties that carry the user's choices for this component.
        /// </summary>
        protected virtual void AddInstallProperties(InstallerUserPrefs prefs, IDictionary<string, string> properties)
        {
            if (this._addProperties != null)
            {
                this._addProperties(prefs, properties);
            }
        }

        /// <summary>
        /// Gets the names, under the Uninstall key, of the registrations that may belong to this product.
        /// </summary>
        protected virtual IEnumerable<string> RegistrationKeys()
        {
            // The media's own product code first, then every product Windows Installer relates to
            // the upgrade code; callers remove duplicates.
            if (!string.IsNullOrEmpty(this.ProductCode))
            {
                yield return this.ProductCode;
            }

            if (!string.IsNullOrEmpty(this.UpgradeCode))
            {
                foreach (var productCode in WindowsInstaller.RelatedProducts(this.UpgradeCode))
                {
                    yield return productCode;
                }
            }
        }

        /// <summary>
        /// Forgets what was read about the registration, so that it is read again.
        /// </summary>
        protected void ResetDetection()
        {
            lock (this._syncRoot)
            {
                this._registration = null;
            }
        }

        /// <summary>
        /// Creates the exception that reports a failure of this component.
        /// </summary>
        protected ComponentInstallException Failure(string message, int exitCode, string details, string logPath)
        {
            var exception = new ComponentInstallException(message, this.FullPackagePath, string.Empty, exitCode, details)
            {
                ComponentFailureReason = message
            };

            // No log is attached when the program never started.
            if (!string.IsNullOrEmpty(logPath))
            {
                exception.ComponentLog = logPath;
            }

            return exception;
        }

        private IDictionary<string, string> GetInstallProperties()
        {
            // Keys compare without case, so a property added as "installdir" replaces INSTALLDIR
            // instead of being passed twice.
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // The registration the package is expected to make, logged by Windows Installer.
            properties["MI_PRODUCTCODE"] = this.ProductCode;
            properties["MI_UPGRADECODE"] = this.UpgradeCode;
            properties["MI_PRODUCTNAME"] = this.Name;
            properties["MI_PRODUCTVERSION"] = this.Version;

            var prefs = InstallationEnvironment.UserPrefs;
            if (prefs != null)
            {
                // Packages open the firewall ports of their services when asked to.
                properties["CONFIGURE_FIREWALL"] = prefs.ChangeFirewall ? "1" : "0";
                if (!this.IsPrerequisite)
                {
                    // The folder chosen on the components page; prerequisites keep their own.
                    properties["INSTALLDIR"] = prefs.InstallPath;
                }

                // Runs last, so a component's own properties can override CONFIGURE_FIREWALL and
                // INSTALLDIR.
                this.AddInstallProperties(prefs, properties);
            }

            return properties;
        }

        private IEnumerable<string> InstalledProductCodes()
        {
            var codes = new List<string>();
            // The product code usually also appears among the related products, hence Distinct.
            foreach (var key in this.RegistrationKeys().Distinct(StringComparer.OrdinalIgnoreCase))
            {
                bool exists;
                // Only whether the registration exists matters here; the version text is
                // discarded.
                WindowsInstaller.ReadDisplayVersion(key, out exists);
                if (exists)
                {
                    codes.Add(key);
                }
            }

            return codes;
        }

        /// <summary>
        /// Runs an installer program, waits for it and takes its Windows Installer exit code: a restart it needs
        /// is recorded in <paramref name="context"/>; a cancel or a failure is thrown.
        /// </summary>
        /// <param name="fileName">The program (msiexec.exe, or the product's own setup program).</param>
        /// <param name="arguments">Its arguments.</param>
        /// <param name="loggedArguments">The arguments as they may be logged (passwords and tokens hidden).</param>
        /// <param name="context">The run's state.</param>
        /// <param name="logPath">The log the program writes, or null.</param>
        protected void RunInstaller(string fileName, string arguments, string loggedArguments, InstallationContext context, string logPath)
        {
            int exitCode;
            try
            {
                exitCode = WindowsInstaller.Run(fileName, arguments, loggedArguments);
            }
            catch (Win32Exception ex)
            {
                throw this.Failure(
                    string.Format(CultureInfo.CurrentCulture, "{0} could not be started for {1}: {2}", fileName, this.Name, ex.Message),
                    ex.NativeErrorCode,
                    ex.ToString(),
                    null);
            }
            finally
            {
                // Runs even when the program could not start, so that the next status read sees
                // whatever the program changed.
                this.ResetDetection();
            }

            switch (exitCode)
            {
                case WindowsInstaller.ErrorSuccess:
                    break;
                case WindowsInstaller.ErrorSuccessRebootRequired:
                    // A needed restart is recorded, not thrown; the run goes on.
                    context.RequireReboot(RebootBehavior.RequireReboot);
                    break;
                case WindowsInstaller.ErrorSuccessRebootInitiated:
                    context.RequireReboot(RebootBehavior.ImmediateReboot);
                    break;
                case WindowsInstaller.ErrorInstallUserExit:
                    // A cancel is reported apart from a failure, as an OperationCanceledException.
                    throw new OperationCanceledException(
                        string.Format(CultureInfo.CurrentCulture, "The installation of {0} was cancelled.", this.Name));
                default:
                    throw this.Failure(
                        string.Format(CultureInfo.CurrentCulture, "The installation of {0} failed with error {1}.", this.Name, exitCode),
                        exitCode,
                        string.Format(CultureInfo.InvariantCulture, "{0} {1} returned {2}; see {3}", fileName, loggedArguments, exitCode, logPath),
                        logPath);
            }
        }

        private void RunWindowsInstaller(StringBuilder arguments, InstallationContext context, IDictionary<string, string> properties)
        {
            // Named after the package file, e.g. "x64\Foo.msi" logs to "Foo.log" in the default
            // log folder.
            var logPath = Path.Combine(Log.DefaultLogPath, Path.GetFileNameWithoutExtension(this.PackagePath) + ".log");
            arguments.Append(" /qn /norestart /l*v ").Append(Quote(logPath));

            // The logged copy starts from the same switches, before any property is appended.
            var logged = new StringBuilder(arguments.ToString());
            // Empty values are left out, so the package keeps its own default for them.
            foreach (var property in properties.Where(p => !string.IsNullOrEmpty(p.Value)))
            {
                arguments.Append(' ').Append(property.Key).Append('=').Append(Quote(property.Value));
                // Any key that contains PASSWORD or TOKEN, in any case (e.g. DB_PASSWORD), is
                // masked in the logged copy only; the real arguments still carry the value.
                var shown = new[] { "PASSWORD", "TOKEN" }.Any(secret => property.Key.IndexOf(secret, StringComparison.OrdinalIgnoreCase) >= 0) ? "********" : property.Value;
                logged.Append(' ').Append(property.Key).Append('=').Append(Quote(shown));
            }

            this.RunInstaller(WindowsInstaller.MsiExec, arguments.ToString(), logged.ToString(), context, logPath);
        }

        private Registration Detect(bool refresh)
        {
            lock (this._syncRoot)
            {
                if (refresh || this._registration == null)
                {
                    this._registration = this.ReadRegistration();
                }

                return this._registration;
            }
        }

        private Registration ReadRegistration()
        {
            var registration = new Registration();
            foreach (var key in this.RegistrationKeys().Distinct(StringComparer.OrdinalIgnoreCase))
            {
                bool exists;
                var text = WindowsInstaller.ReadDisplayVersion(key, out exists);
                if (!exists)
                {
                    continue;
                }

                registration.Exists = true;
                MsiVersion version;
                // Keeps the highest version that parses. Registrations at 7.1 and 7.3 give 7.3; a
                // single one with unreadable text leaves Exists true and Version null, which reads
                // as Corrupt.
                if (MsiVersion.TryParse(text, out version) && (registration.Version == null || version > registration.Version))
                {
                    registration.Version = version;
                }
            }

            return registration;
        }

        /// <summary>
        /// Puts <paramref name="value"/> in quotes for a command line.
        /// </summary>
        protected static string Quote(string value)
        {
            // Embedded quotes are doubled: a"b becomes "a""b".
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private sealed class Registration
        {
            public bool Exists { get; set; }

            public MsiVersion Version { get; set; }
        }
    }
}

namespace Obrotro.MetaInstaller.Server.Components
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// StoreFront, installed by its own setup program (not a Windows Installer package), which registers it in
    /// Programs and Features under its name.
    /// </summary>
    public class StoreFrontComponent : InstallableComponent
    {
        private const string SetupProgram = @"x64\StoreFront\ObrotroStoreFront-x64.exe";
        private const string RegistrationName = "Obrotro StoreFront";

        public StoreFrontComponent(InstallationManager manager)
            : base(manager, RegistrationName, SetupProgram, null, null)
        {
        }

        /// <summary>
        /// Gets the full path of StoreFront's setup program on the media.
        /// </summary>
        public static string StoreFrontInstallerPath
        {
            get { return Path.Combine(InstallationEnvironment.CDRoot, SetupProgram); }
        }

        public override int EstimatedInstallSeconds
        {
            get { return 300; }
        }

        public override bool CanInstallOnThisMachine()
        {
            return OsRules.IsServer2016OrLater;
        }

        public override void Install(InstallationContext context)
        {
            this.RunInstaller(StoreFrontInstallerPath, "-silent", "-silent", context, null);
        }

        public override void Reconfigure(InstallationContext context)
        {
            this.Install(context);
        }

        public override void Repair(InstallationContext context)
        {
            this.Install(context);
        }

        public override void Remove(InstallationContext context)
        {
            this.RunInstaller(StoreFrontInstallerPath, "-uninstall -silent", "-uninstall -silent", context, null);
        }

        protected override IEnumerable<string> RegistrationKeys()
        {
            yield return RegistrationName;
        }
    }
}

namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Obrotro.MetaInstaller.ConnectorComponents.ComponentGroups;
    using Obrotro.MetaInstaller.PrintServer.ComponentGroups;
    using Obrotro.MetaInstaller.RemotePC.ComponentGroups;
    using Obrotro.MetaInstaller.Server.ComponentGroups;
    using Obrotro.MetaInstaller.Server.Components;
    using Obrotro.MetaInstaller.SPA.ComponentGroups;
    using Obrotro.MetaInstaller.SRComponents.ComponentGroups;
    using Obrotro.MetaInstaller.UserCredentialComponents.ComponentGroups;
    using Obrotro.MetaInstaller.Vda.ComponentGroups;

    /// <summary>
    /// Knows one product's component groups and components, and installs, upgrades, reconfigures or removes the
    /// groups the user selected.
    /// </summary>
    public class InstallationManager
    {
        /// <summary>
        /// The version of the release on this media (the version of every package on it).
        /// </summary>
        internal const string ReleaseVersion = "7.41.3100.0";

        /// <summary>
        /// The upgrade code of the older XenApp server product, which cannot be upgraded by this media.
        /// </summary>
        private const string XenAppUpgradeCode = "{0C086630-3840-42BF-A60B-C84DDFD49471}";

        private readonly object _syncRoot = new object();
        private readonly List<IInstallableComponent> _components = new List<IInstallableComponent>();

        public InstallationManager(ProductName productName)
        {
            this.ProductName = productName;
            this.InstallContext = new InstallationContext();

            // The product's own registration comes first, so that GetComponent<MetaInstallerComponent>() finds it.
            this._components.Add(this.CreateMetaInstallerComponent(productName));
            this.ComponentGroups = new ReadOnlyCollection<IInstallableComponentGroup>(this.CreateGroups(productName));
        }

        public ProductName ProductName { get; private set; }

        /// <summary>
        /// Gets the product's component groups, in installation order.
        /// </summary>
        public ReadOnlyCollection<IInstallableComponentGroup> ComponentGroups { get; private set; }

        /// <summary>
        /// Gets or sets the state of the current install run.
        /// </summary>
        public InstallationContext InstallContext { get; set; }

        /// <summary>
        /// Gets the component groups of the last <see cref="DoAction"/> (what a restart in its middle resumes).
        /// </summary>
        public ICollection<IInstallableComponentGroup> ActionGroups { get; private set; }

        /// <summary>
        /// Gets or sets what the install run reports its steps to (may be null).
        /// </summary>
        public IInstallationUI UI { get; set; }

        /// <summary>
        /// Gets a value indicating whether an older version of any of the product's components is installed.
        /// </summary>
        public bool UpgradingAnyComponent
        {
            get
            {
                return this.ComponentGroups
                    .SelectMany(group => group.Components)
                    .OfType<InstallableComponent>()
                    .Any(component => component.InstallationStatus() == InstallState.Upgradeable);
            }
        }

        /// <summary>
        /// Determines whether the older XenApp server product is installed (this media cannot install beside it).
        /// </summary>
        public static bool IsXenAppInstalled()
        {
            return Msi.EnumRelatedProducts(XenAppUpgradeCode, 0) != null;
        }

        /// <summary>
        /// Gets the product's component of type <typeparamref name="T"/> (see <see cref="GetComponent(Type)"/>).
        /// </summary>
        public T GetComponent<T>()
        {
            return (T)this.GetComponent(typeof(T));
        }

        /// <summary>
        /// Gets the component of the given type: the product's own one, or else one created for this product
        /// (so that every component class can be asked about, whichever product runs).
        /// </summary>
        /// <returns>The component, or null when no component of that type can exist.</returns>
        public IInstallableComponent GetComponent(Type componentType)
        {
            lock (this._syncRoot)
            {
                var found = this._components.FirstOrDefault(component => component.GetType() == componentType)
                            ?? this._components.FirstOrDefault(componentType.IsInstanceOfType);
                if (found != null)
                {
                    return found;
                }

                if (componentType.IsAbstract
                    || !typeof(IInstallableComponent).IsAssignableFrom(componentType)
                    || componentType.GetConstructor(new[] { typeof(InstallationManager) }) == null)
                {
                    return null;
                }

                var created = (IInstallableComponent)Activator.CreateInstance(componentType, this);
                this._components.Add(created);
                return created;
            }
        }

        /// <summary>
        /// Gets the prerequisites that installing <paramref name="groups"/> installs first: the requested
        /// prerequisites of the groups that are not installed yet, in order.
        /// </summary>
        public IList<IInstallableComponent> GetPrerequisites(IEnumerable<IInstallableComponentGroup> groups)
        {
            return this.Order(groups)
                .SelectMany(group => group.Components)
                .OfType<InstallableComponent>()
                .Where(component => component.IsPrerequisite && component.IsRequested && !component.AlreadyInstalled)
                .Distinct()
                .Cast<IInstallableComponent>()
                .ToList();
        }

        /// <summary>
        /// Installs (or upgrades), reconfigures, repairs or removes the components of <paramref name="groups"/>,
        /// as <see cref="InstallationEnvironment.InstallationMode"/> asks, and reports every step to <see cref="UI"/>.
        /// </summary>
        /// <returns>Success, RebootRequired, Reboot (a restart is under way), Failure or Cancelled.</returns>
        public InstallResult DoAction(ICollection<IInstallableComponentGroup> groups)
        {
            if (this.InstallContext == null)
            {
                this.InstallContext = new InstallationContext();
            }

            this.ActionGroups = groups;
            var run = new InstallationRun(this, this.InstallContext, this.UI, InstallationEnvironment.InstallationMode, this.Order(groups));
            return run.Execute();
        }

        /// <summary>
        /// Determines whether <paramref name="mode"/> removes what is installed.
        /// </summary>
        internal static bool IsRemoval(InstallMode mode)
        {
            return mode == InstallMode.Remove || mode == InstallMode.RemoveAll || mode == InstallMode.RemoveSilent
                   || mode == InstallMode.Uninstall || mode == InstallMode.Rollback;
        }

        /// <summary>
        /// Gets the release <paramref name="installed"/> belongs to, compared with the release on the media.
        /// </summary>
        internal static ProductVersion ReleaseOf(MsiVersion installed, MsiVersion media)
        {
            if (installed > media)
            {
                return ProductVersion.UnknownNewer;
            }

            if (installed.Equals(media))
            {
                return ProductVersion.Current;
            }

            if (installed.Major < 7)
            {
                return ProductVersion.UnknownOlder;
            }

            if (installed.Major == 7 && installed.Minor < 6)
            {
                return ProductVersion.Excalibur;
            }

            if (installed.Major == 7 && installed.Minor < 15)
            {
                return ProductVersion.Jasper;
            }

            return ProductVersion.Previous;
        }

        /// <summary>
        /// Puts <paramref name="groups"/> in the product's installation order (groups of another manager last).
        /// </summary>
        internal IList<IInstallableComponentGroup> Order(IEnumerable<IInstallableComponentGroup> groups)
        {
            return groups
                .Where(group => group != null)
                .Distinct()
                .Select((group, index) => new { group, index, order = this.ComponentGroups.IndexOf(group) })
                .OrderBy(item => item.order < 0 ? int.MaxValue : item.order)
                .ThenBy(item => item.index)
                .Select(item => item.group)
                .ToList();
        }

        private MetaInstallerComponent CreateMetaInstallerComponent(ProductName productName)
        {
            switch (productName)
            {
                case ProductName.Server:
                    return new ServerMetaInstallerComponent(this);
                case ProductName.SPA:
                    return new SPAMetaInstallerComponent(this);
                default:
                    return new MetaInstallerComponent(this);
            }
        }

        private List<IInstallableComponentGroup> CreateGroups(ProductName productName)
        {
            switch (productName)
            {
                case ProductName.Server:
                    return new List<IInstallableComponentGroup>
                    {
                        new BrokerServicesComponentGroup(this),
                        new ManagementConsoleComponentGroup(this),
                        new WebStudioComponentGroup(this),
                        new DmcComponentGroup(this),
                        new LicenseServerComponentGroup(this),
                        new StoreFrontComponentGroup(this),
                        new SPABrokerComponentGroup(this)
                    };
                case ProductName.Vda:
                    return new List<IInstallableComponentGroup>
                    {
                        new XdsComponentGroup(this),
                        new RdsComponentGroup(this),
                        new PluginComponentGroup(this)
                    };
                case ProductName.RemotePC:
                    return new List<IInstallableComponentGroup> { new RemotePCComponentGroup(this) };
                case ProductName.PrintServer:
                    return new List<IInstallableComponentGroup> { new PrintServerComponentGroup(this) };
                case ProductName.UserCredential:
                    return new List<IInstallableComponentGroup> { new UserCredentialComponentGroup(this) };
                case ProductName.SR:
                    return new List<IInstallableComponentGroup>
                    {
                        new SRServerComponentGroup(this),
                        new SRAgentComponentGroup(this),
                        new SRPlayerComponentGroup(this)
                    };
                case ProductName.Connector:
                    return new List<IInstallableComponentGroup> { new ConnectorComponentGroup(this) };
                case ProductName.SPA:
                    return new List<IInstallableComponentGroup> { new SPABrokerComponentGroup(this) };
                default:
                    throw new ArgumentOutOfRangeException("productName", productName, "Unknown product.");
            }
        }
    }
}

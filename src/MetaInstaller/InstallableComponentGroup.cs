namespace Obrotro.MetaInstaller
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A component group: its own components (which make up its install state), the components that go with them
    /// (prerequisites, shared services) and the optional components pages add.
    /// </summary>
    public abstract class InstallableComponentGroup : IInstallableComponentGroup
    {
        private readonly List<InstallableComponent> _coreComponents;

        /// <param name="manager">The product's manager, which owns the components.</param>
        /// <param name="name">The name shown for the group.</param>
        /// <param name="commandLineName">The name used with <c>/components</c>.</param>
        /// <param name="coreComponents">The group's own components.</param>
        /// <param name="additionalComponents">Components installed with them that do not make up the group's state.</param>
        /// <param name="tcpPorts">The TCP ports the group listens on.</param>
        /// <param name="totalPhysicalMemoryRequired">The memory the machine needs, in MB.</param>
        protected InstallableComponentGroup(
            InstallationManager manager,
            string name,
            string commandLineName,
            IEnumerable<InstallableComponent> coreComponents,
            IEnumerable<InstallableComponent> additionalComponents,
            IEnumerable<string> tcpPorts,
            int totalPhysicalMemoryRequired)
        {
            this.Manager = manager;
            this.Name = name;
            this.CommandLineName = commandLineName;
            this._coreComponents = coreComponents.ToList();
            this.Components = new List<IInstallableComponent>(this._coreComponents);
            foreach (var component in additionalComponents ?? Enumerable.Empty<InstallableComponent>())
            {
                // Prerequisites first, as they are installed first.
                if (component.IsPrerequisite)
                {
                    ((List<IInstallableComponent>)this.Components).Insert(0, component);
                }
                else
                {
                    this.Components.Add(component);
                }
            }

            this.TcpPorts = new List<string>(tcpPorts ?? Enumerable.Empty<string>());
            this.TotalPhysicalMemoryRequired = totalPhysicalMemoryRequired;
        }

        public string Name { get; private set; }

        public string CommandLineName { get; private set; }

        public ICollection<IInstallableComponent> Components { get; private set; }

        public ICollection<string> TcpPorts { get; private set; }

        public int TotalPhysicalMemoryRequired { get; private set; }

        /// <summary>
        /// Gets the group's own components, which make up its install state.
        /// </summary>
        internal IEnumerable<InstallableComponent> CoreComponents
        {
            get { return this._coreComponents; }
        }

        /// <summary>
        /// Gets the manager of the product the group belongs to.
        /// </summary>
        protected InstallationManager Manager { get; private set; }

        public virtual bool CanInstallOnThisMachine()
        {
            return this._coreComponents.All(component => component.CanInstallOnThisMachine());
        }

        public InstallState InstallationStatus(bool refresh = false)
        {
            var states = this._coreComponents.Select(component => component.InstallationStatus(refresh)).ToList();

            if (states.All(state => state == InstallState.NotInstalled))
            {
                return InstallState.NotInstalled;
            }

            if (states.Contains(InstallState.Corrupt))
            {
                return InstallState.Corrupt;
            }

            if (states.Contains(InstallState.Upgradeable))
            {
                return InstallState.Upgradeable;
            }

            return states.All(state => state == InstallState.Installed) ? InstallState.Installed : InstallState.Incomplete;
        }

        public virtual bool IsReconfigurable()
        {
            return false;
        }

        public virtual void PerformPreOperationInitialization(bool applyEnvironment)
        {
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}

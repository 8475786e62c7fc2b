namespace Obrotro.MetaInstaller
{
    using System.Collections.Generic;

    /// <summary>
    /// A product part the user selects on the components page (Delivery Controller, Studio, VDA, ...):
    /// the components that are installed together for it.
    /// </summary>
    public interface IInstallableComponentGroup
    {
        /// <summary>
        /// Gets the name shown for the group.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the name the group is selected by on the command line (<c>/components NAME</c>).
        /// </summary>
        string CommandLineName { get; }

        /// <summary>
        /// Gets the components installed for the group, in installation order. Pages add and remove the optional
        /// components the user chose.
        /// </summary>
        ICollection<IInstallableComponent> Components { get; }

        /// <summary>
        /// Gets the TCP ports the group's services listen on (opened in the firewall when the user lets the installer do it).
        /// </summary>
        ICollection<string> TcpPorts { get; }

        /// <summary>
        /// Gets the physical memory, in MB, the machine needs for the group.
        /// </summary>
        int TotalPhysicalMemoryRequired { get; }

        /// <summary>
        /// Determines whether every component of the group can be installed on this machine.
        /// </summary>
        bool CanInstallOnThisMachine();

        /// <summary>
        /// Gets what is installed of the group's own components.
        /// </summary>
        /// <param name="refresh">True to read the registrations again instead of using what was read before.</param>
        InstallState InstallationStatus(bool refresh = false);

        /// <summary>
        /// Determines whether the group is installed and has settings that running the installer again can change.
        /// </summary>
        bool IsReconfigurable();

        /// <summary>
        /// Adapts the group's components to the choices made so far (for a VDA: to the machine's environment).
        /// </summary>
        /// <param name="applyEnvironment">True to apply the environment chosen in the user's preferences.</param>
        void PerformPreOperationInitialization(bool applyEnvironment);
    }
}

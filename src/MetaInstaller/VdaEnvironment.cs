namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// What the machine that gets the VDA is used for.
    /// </summary>
    public enum VdaEnvironment
    {
        /// <summary>A VDA registered with Delivery Controllers, not a master image.</summary>
        XDS,

        /// <summary>A master image for Machine Creation Services.</summary>
        MasterMcs,

        /// <summary>A master image for Provisioning Services.</summary>
        MasterPvs,

        /// <summary>A machine users work on directly (Remote PC Access or a dedicated machine).</summary>
        EndUser,

        /// <summary>Image provisioned by Machine Creation Services.</summary>
        MachineCreationServices,

        /// <summary>Image streamed by Provisioning Services (standard image).</summary>
        Standard,

        /// <summary>A VDA that connects out to the cloud with an enrollment token.</summary>
        WebSocketVda
    }
}

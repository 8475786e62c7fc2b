namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// What the machine that gets the VDA is used for. Names that mean the same environment share a value.
    /// </summary>
    public enum VdaEnvironment
    {
        /// <summary>A VDA registered with Delivery Controllers, not a master image.</summary>
        XDS,

        /// <summary>A machine users work on directly (Remote PC Access or a dedicated machine): not a master image.</summary>
        EndUser = XDS,

        /// <summary>A master image for Machine Creation Services.</summary>
        MasterMcs,

        /// <summary>Image provisioned by Machine Creation Services.</summary>
        MachineCreationServices = MasterMcs,

        /// <summary>A master image for Provisioning Services.</summary>
        MasterPvs,

        /// <summary>Image streamed by Provisioning Services (standard image).</summary>
        Standard = MasterPvs,

        /// <summary>A VDA that connects out to the cloud with an enrollment token.</summary>
        WebSocketVda
    }
}

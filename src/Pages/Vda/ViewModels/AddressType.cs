namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    /// <summary>
    /// How the VDA finds its Delivery Controllers. The values index the controller page's list of choices
    /// (configure later, addresses, Active Directory, MCS); None is that no controller is configured.
    /// </summary>
    public enum AddressType
    {
        None = 0,
        /// <summary>
        /// ConfigureLater is an alias of None: both are 0 and compare equal.
        /// </summary>
        ConfigureLater = None,
        RegistryBasedEntry = 1,
        ActiveDirectory = 2,
        McsProvided = 3,
        WebSocketVda = 4
    }
}

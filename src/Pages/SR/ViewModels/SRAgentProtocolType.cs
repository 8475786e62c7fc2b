namespace Obrotro.MetaInstaller.UI.Pages.SR.ViewModels
{
    /// <summary>
    /// The protocol that the Session Recording agent uses to reach the server.
    /// </summary>
    public enum SRAgentProtocolType
    {
        /// <summary>
        /// Https is the first member, so it is this enum's default value.
        /// </summary>
        Https,
        Http
    }
}

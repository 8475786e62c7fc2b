namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// The products on the media; each has its own setup exe and <see cref="InstallationManager"/>.
    /// </summary>
    public enum ProductName
    {
        Server,
        Vda,
        PrintServer,
        UserCredential,
        SR,
        Connector,
        SPA,
        RemotePC
    }
}

namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// The Windows release the installer runs on (<see cref="InstallationEnvironment.OSVersion"/>).
    /// Unknown when the machine is not Windows or the release is not recognised.
    /// </summary>
    public enum OS
    {
        Unknown,
        win2K,
        winXp,
        win2K3,
        winVista,
        win2K8,
        win7,
        win2K8R2,
        win8,
        win2K12,
        win81,
        win2K12R2,
        win10,
        win11,
        win2K16,

        /// <summary>Windows Server 2016 installed in Chinese (Simplified): the splash uses another font there.</summary>
        ChineseWinSvr16,
        win2K19,
        win2K22,
        win2K25
    }
}

namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// The release an installed product belongs to, oldest first, so that releases compare with &lt; and &gt;=.
    /// </summary>
    public enum ProductVersion
    {
        /// <summary>Nothing is installed.</summary>
        None,

        /// <summary>A release older than any listed here.</summary>
        UnknownOlder,

        /// <summary>7.0 to 7.5.</summary>
        Excalibur,

        /// <summary>7.6 to 7.14.</summary>
        Jasper,

        /// <summary>7.15 or later, older than the release on this media.</summary>
        Previous,

        /// <summary>The release on this media.</summary>
        Current,

        /// <summary>A release newer than the one on this media.</summary>
        UnknownNewer
    }
}

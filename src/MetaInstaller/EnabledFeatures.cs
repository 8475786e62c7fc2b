namespace Obrotro.MetaInstaller
{
    using System;

    /// <summary>
    /// Feature switches of the installer. Each feature is on unless the machine turns it off with a DWORD value of 0
    /// named after the feature under HKLM\SOFTWARE\Obrotro\MetaInstall\Features.
    /// </summary>
    public static class EnabledFeatures
    {
        private const string FeaturesKey = @"SOFTWARE\Obrotro\MetaInstall\Features";

        /// <summary>
        /// Gets a value indicating whether the License Server errors page replaces the compatibility page.
        /// </summary>
        public static bool LSErrorsPoi
        {
            get { return IsEnabled("LSErrorsPoi"); }
        }

        /// <summary>
        /// Gets a value indicating whether the site's state is checked (site tests) before a Controller upgrade.
        /// </summary>
        public static bool CheckSiteStateBeforeUpgradePoi
        {
            get { return IsEnabled("CheckSiteStateBeforeUpgradePoi"); }
        }

        private static bool IsEnabled(string feature)
        {
            var value = RegistryUtilities.GetRegValue(FeaturesKey, feature);
            if (value == null)
            {
                return true;
            }

            try
            {
                return Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture) != 0;
            }
            catch (Exception)
            {
                Log.TraceErr("Ignoring unreadable feature switch {0}={1}", feature, value);
                return true;
            }
        }
    }
}

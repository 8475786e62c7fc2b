namespace Obrotro.MetaInstaller
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Queries Windows Installer about installed products and packages on the media.
    /// </summary>
    public static class Msi
    {
        private const int ErrorSuccess = 0;
        private const int ErrorMoreData = 234;
        private const uint MsiOpenPackageIgnoreMachineState = 1;

        /// <summary>
        /// Gets the product code of the <paramref name="index"/>-th installed product that carries <paramref name="upgradeCode"/>.
        /// </summary>
        /// <returns>The product code, or null when there are not that many.</returns>
        public static string EnumRelatedProducts(string upgradeCode, uint index)
        {
            var products = WindowsInstaller.RelatedProducts(upgradeCode);
            return index < products.Count ? products[(int)index] : null;
        }

        /// <summary>
        /// Gets the version registered for the installed product <paramref name="productKey"/>
        /// (<see cref="MsiVersion.Min"/> when it is not installed or carries no version).
        /// </summary>
        public static void GetInstalledProductVersion(string productKey, out MsiVersion version)
        {
            bool exists;
            var text = WindowsInstaller.ReadDisplayVersion(productKey, out exists);
            if (!MsiVersion.TryParse(text, out version))
            {
                version = MsiVersion.Min;
            }
        }

        /// <summary>
        /// Gets the ProductVersion property of the package <paramref name="msiPath"/>
        /// (<see cref="MsiVersion.Min"/> when it cannot be read, e.g. where there is no Windows Installer).
        /// </summary>
        public static MsiVersion GetPackageVersion(string msiPath)
        {
            IntPtr handle = IntPtr.Zero;
            try
            {
                if (MsiOpenPackageEx(msiPath, MsiOpenPackageIgnoreMachineState, out handle) != ErrorSuccess)
                {
                    Log.TraceErr("Cannot open the package {0}.", msiPath);
                    return MsiVersion.Min;
                }

                var length = 64u;
                var value = new StringBuilder((int)length);
                var result = MsiGetProductProperty(handle, "ProductVersion", value, ref length);
                if (result == ErrorMoreData)
                {
                    length++;
                    value = new StringBuilder((int)length);
                    result = MsiGetProductProperty(handle, "ProductVersion", value, ref length);
                }

                MsiVersion version;
                return result == ErrorSuccess && MsiVersion.TryParse(value.ToString(), out version) ? version : MsiVersion.Min;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Log.TraceErr("Windows Installer is not available to read {0}: {1}", msiPath, ex.Message);
                return MsiVersion.Min;
            }
            finally
            {
                if (handle != IntPtr.Zero)
                {
                    MsiCloseHandle(handle);
                }
            }
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiOpenPackageEx(string packagePath, uint options, out IntPtr handle);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiGetProductProperty(IntPtr handle, string property, StringBuilder value, ref uint length);

        [DllImport("msi.dll")]
        private static extern int MsiCloseHandle(IntPtr handle);
    }
}

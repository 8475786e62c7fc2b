/*
 * Adds a display-name property to ProductName values through an extension block, mapping each
 * product to the fixed name used in Programs and Features and in the wizard title.
 */
namespace Obrotro.MetaInstaller
{
    /// <summary>
    /// Members of <see cref="ProductName"/> values.
    /// </summary>
    public static class ProductNameExtensions
    {
        extension(ProductName productName)
        {
            /// <summary>
            /// Gets the name the product is listed under in Programs and Features (also the wizard's title).
            /// </summary>
            public string MetaInstallerArpName
            {
                get
                {
                    switch (productName)
                    {
                        case ProductName.Server:
                            return "Obrotro Virtual Apps and Desktops 7";
                        case ProductName.Vda:
                        // The Remote PC Access product shares the VDA's name, so both products
                        // show the same entry.
                        case ProductName.RemotePC:
                            return "Obrotro Virtual Delivery Agent";
                        case ProductName.PrintServer:
                            return "Obrotro Universal Print Server";
                        case ProductName.UserCredential:
                            return "Obrotro User Credential Service";
                        case ProductName.SR:
                            return "Obrotro Session Recording";
                        case ProductName.Connector:
                            return "Obrotro Connector";
                        case ProductName.SPA:
                            return "Obrotro Secure Private Access";
                        // Every declared member has its own case, so this branch only handles
                        // values cast from numbers outside the enum; for example, (ProductName)42
                        // yields the fixed prefix followed by "42".
                        default:
                            return "Obrotro " + productName;
                    }
                }
            }
        }
    }
}

// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): button captions of the message dialog
// (MessageDialogStrings.resx beside this file).
using System.Globalization;
using System.Resources;

namespace Obrotro.Console.CommonControls.Services
{
    internal static class MessageDialogStrings
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    // Manifest name given by the build: RootNamespace + folder + file name (no DependentUpon naming on net48).
                    resourceManager = new ResourceManager(
                        "Obrotro.Console.CommonControls.Obrotro.Console.CommonControls.Services.MessageDialogStrings",
                        typeof(MessageDialogStrings).Assembly);
                }

                return resourceManager;
            }
        }

        internal static string Ok
        {
            get { return ResourceManager.GetString("Ok", CultureInfo.CurrentUICulture); }
        }

        internal static string Cancel
        {
            get { return ResourceManager.GetString("Cancel", CultureInfo.CurrentUICulture); }
        }

        internal static string Yes
        {
            get { return ResourceManager.GetString("Yes", CultureInfo.CurrentUICulture); }
        }

        internal static string No
        {
            get { return ResourceManager.GetString("No", CultureInfo.CurrentUICulture); }
        }
    }
}

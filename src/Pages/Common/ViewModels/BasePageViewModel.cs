using Obrotro.MetaInstaller;
using Obrotro.MetaInstaller.WizardFramework;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public class BasePageViewModel : WizardPage
    {
        public BasePageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
        }

        /// <summary>
        /// Returns the shared data model.
        /// </summary>
        public BaseDataModel BaseDataModel
        {
            // Null, not an exception, if DataModel isn't a BaseDataModel.
            get { return DataModel as BaseDataModel; }
        }

        public bool Upgrading
        {
            get { return Obrotro.MetaInstaller.InstallationEnvironment.Upgrading; }
        }

        /// <summary>
        /// Gets a short name for the page, for logging.
        /// </summary>
        internal string ShortName
        {
            // Derive from class name, removing "ViewModel" at end.
            get
            {
                // Runtime type, so each derived page logs its own name.
                string name = GetType().Name;
                const string SUFFIX = "ViewModel";
                // Ordinal match, so culture settings can't affect it; "LicensePageViewModel" gives
                // "LicensePage", and a type named exactly "ViewModel" gives an empty string.
                if (name.EndsWith(SUFFIX, System.StringComparison.Ordinal)) { return name.Substring(0, name.Length - SUFFIX.Length); }
                return name;
            }
        }
    }
}

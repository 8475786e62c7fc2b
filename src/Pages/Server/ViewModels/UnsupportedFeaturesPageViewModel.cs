using System.Globalization;
using System.Windows.Input;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.WizardFramework;

namespace Obrotro.MetaInstaller.UI.Pages.Server.ViewModels
{
    /// <summary>
    /// Before an upgrade: the user acknowledges that the release being installed no longer supports some features.
    /// Next is enabled once the user has ticked the acknowledgement.
    /// </summary>
    public class UnsupportedFeaturesPageViewModel : ServerPageViewModel
    {
        private const string UnsupportedFeaturesLink = @"https://docs.example/en-us/virtual-apps-desktops/2402-ltsr/whats-new/removed-features";

        private bool _readyToContinue;
        private string _releaseName;

        public UnsupportedFeaturesPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.UnsupportedFeatures_PageTitle_Long;
            NavigationTitle = PageStrings.UnsupportedFeatures_PageTitle;

            // The command parameter is ignored; the link is fixed.
            LearnMoreCommand = new SimpleParameterCommand(o => CoreUtilities.OpenUrl(UnsupportedFeaturesLink));

            // The handler below runs only when ReadyToContinue changes, so the starting state is
            // set here.
            NextButtonEnabled = false;
            // Next tracks the tick both ways, so clearing the acknowledgement disables Next again.
            RegisterOnPropertyChangedHandler(() => ReadyToContinue, () => { NextButtonEnabled = ReadyToContinue; });
        }

        /// <summary>
        /// The user acknowledges the features that are no longer supported.
        /// </summary>
        public bool ReadyToContinue
        {
            get { return _readyToContinue; }
            set { OnPropertyChanged(ref _readyToContinue, value, () => ReadyToContinue); }
        }

        /// <summary>
        /// Names the release being installed, which the unsupported features refer to.
        /// </summary>
        public string ReleaseName
        {
            get { return _releaseName; }
            private set { OnPropertyChanged(ref _releaseName, value, () => ReleaseName); }
        }

        /// <summary>
        /// Opens the list of features removed in this release.
        /// </summary>
        public ICommand LearnMoreCommand { get; private set; }

        public override bool GetPageState()
        {
            // Shown only for an upgrade. A resumed installation skips this page.
            return InstallationEnvironment.Upgrading && !InstallationEnvironment.UserPrefs.InstallationResuming;
        }

        public override Result PageActivate(WizardOperation action)
        {
            // Rebuilt on every activation from the manager's product name, so going back and
            // forward always shows the current name.
            ReleaseName = string.Format(
                CultureInfo.CurrentCulture,
                "{0} {1}",
                PageStrings.UnsupportedFeatures_ReleaseNamePrefix,
                InstallationEnvironment.Manager.ProductName.MetaInstallerArpName);

            return base.PageActivate(action);
        }
    }
}

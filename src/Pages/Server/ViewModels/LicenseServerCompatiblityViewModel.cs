/*
 * View model for the license-server compatibility page of a server upgrade. The constructor reads
 * LicenseServerData once and uses it to pick the heading and description strings and the
 * visibility flags, and to build the address and invalid-license text. With an express license,
 * both incompatibility notices are hidden and the no-express-update notice is shown instead.
 * Otherwise, Next starts disabled and then follows the Accepted checkbox. GetPageState decides,
 * from the install mode, the resume flag and the two compatibility results, whether the page
 * reports true.
 */
using System.Globalization;
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.UI.Pages.Server.Views;
using Obrotro.MetaInstaller.UI.Resources;
using Obrotro.MetaInstaller.WizardFramework;
using static Obrotro.MetaInstaller.InstallationEnvironment;

namespace Obrotro.MetaInstaller.UI.Pages.Server.ViewModels
{
	public class LicenseServerCompatiblityViewModel : ServerPageViewModel
	{
		/// <summary>
		/// Bound to the acceptance checkbox. Outside express mode, every change is copied into
		/// NextButtonEnabled by the handler registered in the constructor.
		/// </summary>
		private bool _accepted;
		private string _title;
		private string _description;
        private string _licenseServerAddress;
        private bool _showLicenseServerIncompatible;
        private bool _showLicensesIncompatible;
        private bool _showNoExpressUpdate;
        private string _invalidLicenseFileText;

        public string LicenseServerPageTitle
        {
            get { return _title; }
            set { OnPropertyChanged(ref _title, value, () => LicenseServerPageTitle); }
        }

        public string LicenseServerPageDescription
        {
            get { return _description; }
            set { OnPropertyChanged(ref _description, value, () => LicenseServerPageDescription); }
        }

        public string LicenseServerAddress
        {
            get { return _licenseServerAddress; }
            set { OnPropertyChanged(ref _licenseServerAddress, value, () => LicenseServerAddress); }
        }

        public bool ShowLicenseServerIncompatible
        {
            get { return _showLicenseServerIncompatible; }
            set { OnPropertyChanged(ref _showLicenseServerIncompatible, value, () => ShowLicenseServerIncompatible); }
        }

        public bool ShowLicensesIncompatible
        {
            get { return _showLicensesIncompatible; }
            set { OnPropertyChanged(ref _showLicensesIncompatible, value, () => ShowLicensesIncompatible); }
        }

		public bool Accepted {
			get { return _accepted; }
			set { OnPropertyChanged(ref _accepted, value, () => Accepted); }
		}

        public string InvalidLicenseFileText
        {
            get { return _invalidLicenseFileText; }
            set { OnPropertyChanged(ref _invalidLicenseFileText, value, () => InvalidLicenseFileText); }
        }

        public bool ShowNoExpressUpdate
        {
            get { return _showNoExpressUpdate; }
            set { OnPropertyChanged(ref _showNoExpressUpdate, value, () => ShowNoExpressUpdate); }
        }

        /// <summary>
        /// Computed from ShowNoExpressUpdate alone, so it is false exactly when the license is
        /// express.
        /// </summary>
        public bool NextButtonAvailable => !ShowNoExpressUpdate;

        public LicenseServerCompatiblityViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel) : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.LicenseServerCompatibilityPage_ToEnsureYouUpgradeSuccesfully;
            NavigationTitle = PageStrings.LicenseServerCompatibilityPage_UpgradeSuccessfully;

			// A compatible server means only the license files are at fault. Otherwise
			// LicensesCompatible picks between the server-only and the server-and-files wording.
			if (LicenseServerData.LicenseServerCompatible)
			{
				LicenseServerPageTitle = PageStrings.LicenseServerCompatibilityPage_ItIsEssentialToUpgradeLicenseFile;
                LicenseServerPageDescription = PageStrings.LicenseServerCompatibilityPage_LicenseFilesNotCompatible;
			}
			else
			{
			    LicenseServerPageTitle = LicenseServerData.LicensesCompatible ? PageStrings.LicenseServerCompatibilityPage_ItIsEssentialToUpgradeLicenseServer : PageStrings.LicenseServerCompatibilityPage_ItIsEssentialToUpgradeLicenseServerAndFiles;
			    LicenseServerPageDescription = LicenseServerData.LicensesCompatible ? PageStrings.LicenseServerCompatibilityPage_LicenseServerNotCompatible : PageStrings.LicenseServerCompatibilityPage_LicenseServerAndFilesNotCompatible;
			}

	        ShowLicenseServerIncompatible = !LicenseServerData.LicenseServerCompatible && !LicenseServerData.ExpressLicense;
	        // Joins the address and port with a colon, in the host:port form.
	        LicenseServerAddress = LicenseServerData.LicenseServerAddress + ":" + LicenseServerData.LicenseServerPort;
            ShowLicensesIncompatible = !LicenseServerData.LicensesCompatible && !LicenseServerData.ExpressLicense;
	        ShowNoExpressUpdate = LicenseServerData.ExpressLicense;
            // Inserts SADate into the resource format string using the current UI culture's
            // formatting rules.
            InvalidLicenseFileText = string.Format(CultureInfo.CurrentCulture, PageStrings.LicenseServerCompatibilityPage_InvalidLicenseFile, LicenseServerData.SADate);

			// Next starts disabled in every case. Only the Accepted handler below can enable it,
			// and that handler is registered only for non-express licenses.
			NextButtonEnabled = false;

	        if (!ShowNoExpressUpdate)
	        {
	            RegisterOnPropertyChangedHandler(() => Accepted, () => { NextButtonEnabled = Accepted; });
	        }
        }

		public override bool GetPageState()
		{
			// If we're resuming, we don't allow going back. 
			if (UnderlyingInstallMode == InstallMode.Install) //back button is only available for install mode
			{
				// True is possible only when the server or the license files need upgrading and
				// the installation is not resuming; every other combination falls through to
				// false.
				if (!(LicenseServerData.LicenseServerCompatible && LicenseServerData.LicensesCompatible)) // License server needs upgrading, pull up license server upgrade page.
				{
					return !UserPrefs.InstallationResuming;
				}
			}

			return false;
		}
	}	
}

/*
 * Decides what to tell the user about license server problems found before a server install, and
 * whether to show the page at all. The constructor copies the compatibility flags from
 * InstallationEnvironment.LicenseServerData. It then picks one step message and, for license or SA
 * date problems, a detailed error text built by GetLicenseErrorInfoMessage. OpenLinkCommand opens
 * a help target chosen by the same flag priority, PageValidate asks the user to confirm before
 * moving on, and GetPageState decides from the same license data whether the wizard shows the
 * page.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Server.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    using Obrotro.Console.CommonControls.DialogHost;
    using Obrotro.Console.CommonControls.Services;
    using Obrotro.MetaInstaller;
    using Obrotro.MetaInstaller.UI.Common.Commands;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using Obrotro.MetaInstaller.UI.Resources;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// ViewModel for license server problem feedback page
    /// </summary>
    public class LicenseServerErrorsViewModel : ServerPageViewModel
    {
        /// <summary>
        /// These flags are set once in the constructor from LicenseServerData; the two Incompatible
        /// flags hold the negation of the data's LicenseServerCompatible and LicensesCompatible
        /// values.
        /// </summary>
        private bool _licenseServerIncompatible;
        private bool _licensesIncompatible;
        private bool _saIncompatible;
        private bool _expressLicenseUsed;
        private string _licenseErrorInfoMessage;
        private string __licenseStepMessage;

        /// <summary>
        /// Indicates if the license server is incompatible
        /// </summary>
        public bool LicenseServerIncompatible
        {
            get { return _licenseServerIncompatible; }
            set { OnPropertyChanged(ref _licenseServerIncompatible, value, () => LicenseServerIncompatible); }
        }

        /// <summary>
        /// Indicates if the license is incompatible
        /// </summary>
        public bool LicensesIncompatible
        {
            get { return _licensesIncompatible; }
            set { OnPropertyChanged(ref _licensesIncompatible, value, () => LicensesIncompatible); }
        }

        /// <summary>
        /// Indicates if the SA date is incompatible
        /// </summary>
        public bool SAIncompatible
        {
            get { return _saIncompatible; }
            set { OnPropertyChanged(ref _saIncompatible, value, () => SAIncompatible); }
        }

        /// <summary>
        /// Indicates if the license used is Express
        /// </summary>
        public bool ExpressLicenseUsed
        {
            get { return _expressLicenseUsed; }
            set { OnPropertyChanged(ref _expressLicenseUsed, value, () => ExpressLicenseUsed); }
        }

        /// <summary>
        /// Gets or sets the license error information message
        /// </summary>
        public string LicenseErrorInfoMessage
        {
            get { return _licenseErrorInfoMessage; }
            set { OnPropertyChanged(ref _licenseErrorInfoMessage, value, () => LicenseErrorInfoMessage); }
        }

        /// <summary>
        /// Gets or sets the license step message
        /// </summary>
        public string LicenseStepMessage
        {
            get { return __licenseStepMessage; }
            set { OnPropertyChanged(ref __licenseStepMessage, value, () => LicenseStepMessage); }
        }

        /// <summary>
        /// Gets a command to open License Knowledge Base article
        /// </summary>
        public SimpleParameterCommand OpenLinkCommand { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainWindowViewModel">reference to main window view model</param>
        /// <param name="dataModel">reference to data model</param>
        public LicenseServerErrorsViewModel(WizardFramework.MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            PageTitle = PageStrings.LicenseServerErrorsPage_Title;
            NavigationTitle = PageStrings.LicenseServerErrorsPage_NavigationTitle;
            SAIncompatible = InstallationEnvironment.LicenseServerData.SADateIncompatible;
            LicenseServerIncompatible = !InstallationEnvironment.LicenseServerData.LicenseServerCompatible;
            LicensesIncompatible = !InstallationEnvironment.LicenseServerData.LicensesCompatible;
            ExpressLicenseUsed = InstallationEnvironment.LicenseServerData.ExpressLicense;
            string saDateText = InstallationEnvironment.LicenseServerData.SADate;
            if (saDateText != Properties.Resources.UnknownSADate)
            {
                DateTime.ParseExact(saDateText, "yyyy.MMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
            }

            // Only the first matching problem is described, in the order server, licenses, SA
            // date. A server incompatibility gets a step message but leaves
            // LicenseErrorInfoMessage null, and an Express license with no other problem leaves
            // both messages null.
            if (LicenseServerIncompatible)
            {
                LicenseStepMessage = PageStrings.LicenseServerErrorsPage_Step2_IncompatibleServer;
            }
            else if (LicensesIncompatible)
            {
                LicenseStepMessage = PageStrings.LicenseServerErrorsPage_Step2_IncompatibleLicenses;
                LicenseErrorInfoMessage = GetLicenseErrorInfoMessage(PageStrings.LicenseServerErrorsPage_IncompatibleLicenses, PageStrings.LicenseServerErrorsPage_IncompatibleLicenses_WithInfo);
            }
            else if (SAIncompatible)
            {
                LicenseStepMessage = PageStrings.LicenseServerErrorsPage_Step2_IncompatibleSADate;
                LicenseErrorInfoMessage = GetLicenseErrorInfoMessage(PageStrings.LicenseServerErrorsPage_SA_Invalid, PageStrings.LicenseServerErrorsPage_SA_Invalid_WithInfo);
            }

            // The can-execute predicate always returns true, so the link can be used even when no
            // flag selects a target in OpenLink.
            OpenLinkCommand = new SimpleParameterCommand(OpenLink, o => true);
        }

        /// <summary>
        /// method to get the error message
        /// </summary>
        /// <param name="errorMessage">error message if there is not available license</param>
        /// <param name="errorMessageWithInfo">error message with information if there is needed license</param>  
        /// <returns>error message</returns>
        private string GetLicenseErrorInfoMessage(string errorMessage, string errorMessageWithInfo)
        {
            string message = "";
            // With no available license feature reported, the plain text is returned and no
            // placeholders are filled.
            if (string.IsNullOrEmpty(InstallationEnvironment.LicenseServerData.AvailableLicenseFeature))
            {
                message = errorMessage;
            }
            else
            {
                string saDateText = InstallationEnvironment.LicenseServerData.SADate;
                string currentSADate;
                // An unknown SA date becomes an empty string in the message instead of being
                // parsed.
                if (saDateText != Properties.Resources.UnknownSADate)
                {
                    // Converts the server's yyyy.MMdd form (four-digit year, a dot, then two-digit
                    // month and day) to yyyy-MM-dd; text in any other form makes ParseExact throw
                    // FormatException.
                    currentSADate = DateTime.ParseExact(saDateText, "yyyy.MMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
                }
                else
                {
                    currentSADate = string.Empty;
                }

                // The available license's date gets no unknown-date check, so it must be in
                // yyyy.MMdd form whenever an available feature is reported.
                string availableSADate = DateTime.ParseExact(InstallationEnvironment.LicenseServerData.AvailableLicenseSADate, "yyyy.MMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);

                // Argument positions 0 to 3 are the current feature, current SA date, available
                // feature and available SA date, in that order, for the WithInfo template.
                message = string.Format(CultureInfo.CurrentCulture, errorMessageWithInfo, InstallationEnvironment.LicenseServerData.CurrentLicenseFeature, currentSADate, InstallationEnvironment.LicenseServerData.AvailableLicenseFeature, availableSADate);
            }

            return message;
        }

        /// <summary>
        /// Opens the help target that matches the problem shown, using the same priority as the
        /// constructor so the link and the step message agree.
        /// </summary>
        private void OpenLink(object o)
        {
            Process p = new Process();
            // Shell execute makes the target open with its associated handler rather than being
            // run directly as an executable.
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.RedirectStandardOutput = false;
            if (this.LicenseServerIncompatible)
            {
                p.StartInfo.FileName = PageStrings.LicenseServerErrorsPage_Step2_IncompatibleServer_Target;
            }
            else if (this.LicensesIncompatible)
            {
                p.StartInfo.FileName = PageStrings.LicenseServerErrorsPage_Step2_IncompatibleLicenses_Target;
            }
            else if (this.SAIncompatible)
            {
                p.StartInfo.FileName = PageStrings.LicenseServerErrorsPage_Step2_IncompatibleSADate_Target;
            }
            p.StartInfo.Verb = "open";
            // A failure to start, including when no flag chose a FileName, is traced and swallowed
            // so the page stays usable.
            try
            {
                p.Start();
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
            }
        }

        /// <summary>
        /// Overidden PageValidate
        /// </summary>
        /// <param name="action">Action to perform</param>
        /// <returns>Result</returns>
        public override WizardFramework.Result PageValidate(WizardFramework.WizardOperation action)
        {
            // Only moving forward needs confirmation; other operations go straight to the base
            // check.
            if (action == WizardFramework.WizardOperation.MoveNext)
            {
                var dialogHost = InstallationEnvironment.Container.Resolve<IDialogHost>();
                var messageBox = InstallationEnvironment.Container.Resolve<IMessageDialog>();
                var choiceCollection = new Collection<string>
                {
                    PageStrings.LicenseServerErrorsPage_DialogOkText,
                    PageStrings.LicenseServerErrorsPage_DialogCancelText
                };

                // The result is compared with 0, the index of the OK text in choiceCollection; any
                // other answer stops the move with Result.Cancel before base validation runs.
                if (messageBox.ShowMessage(dialogHost, MessageDialogIcon.Information, PageStrings.LicenseServerErrorsPage_DialogMessage, choiceCollection, 1) != 0)
                {
                    return WizardFramework.Result.Cancel;
                }

                return base.PageValidate(action);
            }

            return base.PageValidate(action);
        }

        /// <summary>
        /// Get page state function. Determines whether or not this page should
        /// be shown, used to skip past pages that do not apply.
        /// </summary>
        /// <returns>true if page should be shown</returns>
        public override bool GetPageState()
        {
            Log.TraceMsg("Get page state");
            // The page appears only in a normal install that is not resuming, and only when at
            // least one license problem flag is set. An Express license alone counts, although the
            // constructor then picks no step message.
            return InstallationEnvironment.UnderlyingInstallMode == InstallMode.Normal &&
                !InstallationEnvironment.UserPrefs.InstallationResuming &&
                (InstallationEnvironment.LicenseServerData.SADateIncompatible ||
                 !InstallationEnvironment.LicenseServerData.LicenseServerCompatible ||
                 !InstallationEnvironment.LicenseServerData.LicensesCompatible ||
                 InstallationEnvironment.LicenseServerData.ExpressLicense);
        }
    }
}

using Obrotro.MetaInstaller.UI.DataModels;

namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    using System.Windows;

    using Obrotro.MetaInstaller.UI.Controls;
    using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
    using static Obrotro.MetaInstaller.InstallationEnvironment;
    using Obrotro.MetaInstaller.WizardFramework;

    /// <summary>
    /// VDA summary view model
    /// </summary>
    public sealed class VdaSummaryPageViewModel : SummaryPageViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VdaSummaryPageViewModel"/> class.
        /// </summary>
        /// <param name="mainWindowViewModel">The main window view model. </param>
        /// <param name="model">The vda data model. </param>
        public VdaSummaryPageViewModel(MainWindowViewModel mainWindowViewModel, VdaDataModel model)
            : base(mainWindowViewModel, model)
        {
            // Every VDA summary reports a restart as needed, whatever was installed; nothing in
            // this class clears the flag.
            this.RebootNeeded = true;
        }
    }
}

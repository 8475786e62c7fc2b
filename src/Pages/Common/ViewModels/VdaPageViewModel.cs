/*
 * A page view model built only with a VdaDataModel, which it returns typed through the
 * VdaDataModel property.
 */
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.WizardFramework;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public class VdaPageViewModel : BasePageViewModel
    {
        public VdaPageViewModel(MainWindowViewModel mainWindowViewModel, VdaDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
        }

        public VdaDataModel VdaDataModel
        {
            get
            {
                // Reads the inherited DataModel property; the as cast returns null if that value
                // is not a VdaDataModel.
                return DataModel as VdaDataModel;
            }
        }
    }
}

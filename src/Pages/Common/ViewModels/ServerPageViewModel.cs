/*
 * A page view model that accepts any BaseDataModel and returns it typed as ServerDataModel.
 */
using Obrotro.MetaInstaller.UI.DataModels;
using Obrotro.MetaInstaller.WizardFramework;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public class ServerPageViewModel : BasePageViewModel
    {
        public ServerPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
        }

        public ServerDataModel ServerDataModel
        {
            get
            {
                // The as cast returns null if the page was built with a different data model type.
                return BaseDataModel as ServerDataModel;
            }
        }
    }
}

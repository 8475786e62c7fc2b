/*
 * Wraps the UserPrefs flag for configuring UPS server printer ports as a bindable property that
 * reads UserPrefs directly and writes through OnPropertyChanged.
 */
namespace Obrotro.MetaInstaller.UI.DataModels
{
    public sealed class PrintServerDataModel : BaseDataModel
    {
        public bool ConfigureUpsServerPrinterPorts
        {
            get
            {
                return UserPrefs.ConfigureUpsServerPrinterPorts;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.ConfigureUpsServerPrinterPorts, value, () => ConfigureUpsServerPrinterPorts);
            }
        }
    }
}

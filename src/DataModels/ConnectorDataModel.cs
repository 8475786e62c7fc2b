/*
 * Exposes the connector port preference as a bindable nullable integer that reads
 * UserPrefs.ConnectorPort directly and writes it through OnPropertyChanged.
 */
namespace Obrotro.MetaInstaller.UI.DataModels
{
    public sealed class ConnectorDataModel:BaseDataModel
    {
        public ConnectorDataModel()
        {
            // Sends the stored port back through the setter once at construction.
            DeliveryControllerPort = UserPrefs.ConnectorPort;
        }

        public int? DeliveryControllerPort
        {
            get
            {
                return UserPrefs.ConnectorPort;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.ConnectorPort, value, () => DeliveryControllerPort);
            }
        }
    }
}

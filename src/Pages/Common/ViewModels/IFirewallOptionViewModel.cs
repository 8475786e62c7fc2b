using System.Collections.ObjectModel;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// An item that needs firewall ports opened when it is selected.
    /// </summary>
    public interface IFirewallOptionViewModel
    {
        string FirewallName { get; }

        /// <summary>
        /// In OptionViewModel, an option is kept in the firewall list only while it is selected and
        /// has at least one port.
        /// </summary>
        bool IsSelected { get; }

        ObservableCollection<string> TcpPorts { get; }

        ObservableCollection<string> UdpPorts { get; }
    }
}

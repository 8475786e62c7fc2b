/*
 * One entry of the agent protocol dropdown, pairing a display name and a protocol type that are
 * fixed at construction. IsSelected raises change notification, and ToString returns the display
 * name, so that name is what appears wherever the entry is turned into text.
 */
using Obrotro.MetaInstaller.UI.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.SR.ViewModels
{
    public sealed class SRProtocolOption : BaseViewModel
    {
        private bool _isSelected;

        public SRProtocolOption(string name,SRAgentProtocolType type) 
        {
            DisplayName = name;
            TypeOfProtocol = type;
        }

        public string DisplayName { get; private set; }

        public SRAgentProtocolType TypeOfProtocol { get; private set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                OnPropertyChanged(ref _isSelected, value, () => IsSelected);
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}

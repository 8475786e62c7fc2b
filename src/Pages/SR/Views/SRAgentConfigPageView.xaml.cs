using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Pages.SR.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.SR.Views
{
    /// <summary>
    /// Shows the page that points the Session Recording agent at its server (address, protocol, port) and tests it.
    /// </summary>
    [DataTemplated(typeof(SRAgentConfigPageViewModel))]
    public partial class SRAgentConfigPageView
    {
        /// <summary>
        /// Builds the controls declared in the XAML; the DataTemplated attribute pairs this view
        /// with SRAgentConfigPageViewModel.
        /// </summary>
        public SRAgentConfigPageView()
        {
            InitializeComponent();
        }
    }
}

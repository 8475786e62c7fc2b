
/*
 * Holds a nullable InstallMode result and a VdaSetup flag, and chooses the page title from that
 * flag: the VDA title string when it is set, otherwise the server title string.
 */
using Obrotro.Console.Common;
using Obrotro.Console.CommonControls;

using Obrotro.MetaInstaller.UI.Resources;

using Obrotro.MetaInstaller.UI.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public class ARPPageViewModel : BaseViewModel
    {
        public InstallMode? Result { get; set; }

        private bool   _vdaSetup;
        public  bool    VdaSetup
        {
            get
            {
                return _vdaSetup;
            }
            set
            {
                // Passes the backing field by ref with a lambda naming VdaSetup, so the base class
                // can store the value and tell which property changed.
                OnPropertyChanged(ref _vdaSetup, value, () => VdaSetup);
            }
        }

        public  string  ArpPageTitle
        {
            get
            {
                // Reads the backing field directly, so the default false gives the server title.
                if (_vdaSetup)
                {
                    return PageStrings.ARPPage_VdaPageTitle;
                }
                else
                {
                    return PageStrings.ARPPage_ServerPageTitle;
                }
            }
        }

        public ARPPageViewModel()
        {
        }
    }
}

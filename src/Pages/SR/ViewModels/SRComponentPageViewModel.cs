/*
 * Component page for Session Recording that adds every component group to the list. A group whose
 * CanInstallOnThisMachine check fails is first disabled and deselected, so it is still listed but
 * switched off.
 */
using Obrotro.MetaInstaller.UI.Pages.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;
using System.Collections.ObjectModel;

namespace Obrotro.MetaInstaller.UI.Pages.SR.ViewModels
{
    public sealed class SRComponentPageViewModel : ComponentPageViewModel
    {
        public SRComponentPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
        }

        public override void InsertComponentIntoList(ComponentGroupViewModel c, ObservableCollection<ComponentGroupViewModel> comList)
        {
            if (!c.ComponentGroup.CanInstallOnThisMachine())
            {
                c.Enabled = false;
                c.IsSelected = false;
            }

            comList.Add(c);
        }
    }
}

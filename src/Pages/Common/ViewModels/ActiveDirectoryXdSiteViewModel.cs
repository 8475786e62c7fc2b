/*
 * Wraps a site GUID and display name as bindable properties that raise change notifications
 * through the base class's OnPropertyChanged helper whenever either is set.
 */
using System;
using System.Linq.Expressions;
using Obrotro.MetaInstaller.UI.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    public class ActiveDirectoryXdSiteViewModel : BaseViewModel
    {
        private Guid _guid;
        public Guid Guid
        {
            get { return _guid; }
            set
            {
                OnPropertyChanged(ref _guid, value, () => Guid);
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                OnPropertyChanged(ref _name, value, () => Name);
            }
        }

        public ActiveDirectoryXdSiteViewModel(Guid guid, string name)
        {
            Guid = guid;
            // A null name falls back to the GUID's string form, so ToString, which returns Name,
            // yields readable text right after construction.
            Name = name ?? guid.ToString();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

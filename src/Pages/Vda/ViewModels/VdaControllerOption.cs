/*
 * A named controller address option that pairs the text shown to the user with its address type.
 */
namespace Obrotro.MetaInstaller.UI.Pages.Vda.ViewModels
{
    using Obrotro.MetaInstaller.UI.Common.ViewModels;

    public sealed class VdaControllerOption : BaseViewModel
    {
        public VdaControllerOption(string name, AddressType type)
        {
            this.DisplayName = name;
            TypeOfAddress = type;

        }

        public string DisplayName { get; private set; }

        public AddressType TypeOfAddress { get; private set; }

        /// <summary>
        /// Lets list controls bound directly to these objects display the name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}

/*
 * Declares no members beyond those it inherits from BaseDataModel.
 */
namespace Obrotro.MetaInstaller.UI.DataModels
{
    public sealed class SSPRDataModel : BaseDataModel
    {
    }
}

using System.Windows.Controls;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// Check box of the component and option lists.
    /// </summary>
    public class ObrotroCheckBox : CheckBox
    {
    }
}

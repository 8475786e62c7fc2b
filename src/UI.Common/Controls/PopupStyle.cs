namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// Size of an <see cref="ObrotroPopup"/>: <see cref="Small"/> (the default) for short texts next to an option,
    /// <see cref="Medium"/> for the longer descriptions of the AutoRun tiles.
    /// </summary>
    public enum PopupStyle
    {
        Small,
        Medium
    }
}

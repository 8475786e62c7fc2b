namespace Obrotro.MetaInstaller.UI.Pages.SPA.Views
{
    /// <summary>
    /// Xaml for ServerFinishedPageView.
    /// </summary>
    public partial class ServerFinishedPageView
    {
    }
}

namespace Obrotro.MetaInstaller.UI.Pages.Common.ViewModels
{
    /// <summary>
    /// Marks the view models that handle the requests of the AutoRun launcher.
    /// </summary>
    public interface IAutoRunRequestHandler
    {
    }
}

// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): error texts to show the user.
using System.Collections.ObjectModel;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// Error messages collected by a view model, shown together by <see cref="WindowBaseViewModel.ShowErrorMessages"/>.
    /// </summary>
    public class UIErrorCollection : Collection<string>
    {
    }
}

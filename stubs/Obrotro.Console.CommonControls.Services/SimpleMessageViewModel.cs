// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): text of a simple message.
namespace Obrotro.Console.CommonControls.Services
{
    public class SimpleMessageViewModel
    {
        public SimpleMessageViewModel(string message)
        {
            this.Message = message;
        }

        public string Message { get; private set; }
    }
}

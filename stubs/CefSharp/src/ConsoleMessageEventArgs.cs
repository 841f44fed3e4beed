// Stand-in for CefSharp's console message event data.
namespace CefSharp
{
    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}

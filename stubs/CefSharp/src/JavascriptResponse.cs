// Stand-in for CefSharp's script result.
namespace CefSharp
{
    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public object Result { get; set; }
    }
}

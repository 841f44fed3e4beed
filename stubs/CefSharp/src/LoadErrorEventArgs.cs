// Stand-in for CefSharp's load error event data.
namespace CefSharp
{
    public class LoadErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Takes no IBrowser and has no Browser property, unlike CefSharp's.
        /// </summary>
        public LoadErrorEventArgs(IFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            Frame = frame;
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }

        public IFrame Frame { get; }

        public CefErrorCode ErrorCode { get; }

        public string ErrorText { get; }

        public string FailedUrl { get; }
    }
}

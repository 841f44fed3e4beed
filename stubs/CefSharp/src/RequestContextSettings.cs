// Stand-in for CefSharp's request context settings.
namespace CefSharp
{
    public class RequestContextSettings
    {
        /// <summary>
        /// The Accept-Language header of the context's requests.
        /// </summary>
        public string AcceptLanguageList { get; set; }
    }
}

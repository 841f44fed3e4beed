// Stand-in (see the project file): an error as logged, with the request it happened in.
using System;
using System.Web;

namespace Elmah
{
    public class Error
    {
        public Error(Exception e, HttpContext context)
        {
            Exception = e ?? throw new ArgumentNullException(nameof(e));
            Time = DateTime.Now;
            Message = e.Message;
            Type = e.GetType().FullName;
            // Only the URL and the user are taken from the request, where Elmah also records its
            // server variables, query string, form and cookies.
            if (context != null)
            {
                Url = context.Request.RawUrl;
                User = context.User?.Identity?.Name;
            }
            StatusCode = e is HttpException http ? http.GetHttpCode() : 0;
        }

        public Exception Exception { get; private set; }
        public DateTime Time { get; private set; }
        public string Message { get; private set; }
        public string Type { get; private set; }
        public string Url { get; private set; }
        public string User { get; private set; }
        public int StatusCode { get; set; }
    }
}

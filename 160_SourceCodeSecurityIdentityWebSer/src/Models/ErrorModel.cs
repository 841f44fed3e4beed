using System.Web;

namespace SourceCode.Security.Identity.WebServices.Models
{
    /// <summary>
    /// The error that a controller hands on to the error page: it is saved in the session before the
    /// redirect, and the error page loads it once.
    /// </summary>
    public class ErrorModel
    {
        private const string SessionKey = "SourceCode.Security.Identity.WebServices.Error";

        public ErrorModel(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public string Title { get; set; }

        public string Description { get; set; }

        public string InnerException { get; set; }

        public string Uri { get; set; }

        public string State { get; set; }

        public ErrorModel SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ErrorModel SetDescription(string description)
        {
            Description = description;
            return this;
        }

        public void Save()
        {
            Save(new HttpContextWrapper(HttpContext.Current));
        }

        public void Save(HttpContextBase httpContext)
        {
            httpContext.Session[SessionKey] = this;
        }

        /// <summary>
        /// Takes the saved error from the session; with none saved, an error without title or description.
        /// </summary>
        public static ErrorModel Load(HttpContextBase httpContext)
        {
            var error = httpContext.Session?[SessionKey] as ErrorModel;
            httpContext.Session?.Remove(SessionKey);
            return error ?? new ErrorModel(null, null);
        }
    }
}

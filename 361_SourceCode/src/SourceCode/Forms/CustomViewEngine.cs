using System.Web;
using System.Web.Mvc;

namespace SourceCode.Forms
{
    /// <summary>
    /// Looks up views only under MVC_Views; the default Views folders are not searched.
    /// </summary>
    public class CustomViewEngine : RazorViewEngine
    {
        /// <summary>
        /// {1} is the controller name and {0} the view name, e.g. "~/MVC_Views/Home/Index.cshtml".
        /// </summary>
        public CustomViewEngine()
            : base()
        {

            //{0} - View Name 
            //{1} - Controller Name
            //Add locations that the View engine need to lookup
            ViewLocationFormats = new[]{
         "~/MVC_Views/{1}/{0}.cshtml",
     
       };
        }
    }
}

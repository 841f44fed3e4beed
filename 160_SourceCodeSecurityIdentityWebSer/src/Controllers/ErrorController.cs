/*
 * Renders the error view with the ErrorModel loaded from the HTTP context, where an earlier
 * request saved it.
 */
using System.Web.Mvc;
using SourceCode.Security.Identity.WebServices.Models;

namespace SourceCode.Security.Identity.WebServices.Controllers
{
    public class ErrorController : Controller
    {
        // GET: Error
        public ActionResult Index()
        {
            return View(ErrorModel.Load(HttpContext));
        }
    }
}

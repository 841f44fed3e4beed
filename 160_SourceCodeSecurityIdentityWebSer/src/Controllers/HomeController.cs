/*
 * Serves the landing page and the error and unauthorized pages; the latter two render whatever
 * ErrorModel an earlier request saved into the HTTP context.
 */
using System.Web.Mvc;
using SourceCode.Security.Identity.WebServices.Models;

namespace SourceCode.Security.Identity.WebServices.Controllers
{
    public class HomeController : Controller
    {
        // GET: Home
        public ActionResult Index()
        {
            return View();
        }

        // GET: Home/Error
        public ActionResult Error()
        {
            // BaseController.RedirectToError sends the browser to this action.
            return View(ErrorModel.Load(HttpContext));
        }

        // GET: Home/Unauthorized
        public ActionResult Unauthorized()
        {
            return View(ErrorModel.Load(HttpContext));
        }
    }
}

/*
 * Serves the signed-in landing page of the Forms token service, passing a title and success
 * message to the default view.
 */
using System.Web.Mvc;

namespace SourceCode.Security.Claims.Sts.Forms.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Unauthenticated requests are turned away before Index runs, so only signed-in users see
        /// the success message.
        /// </summary>
        [Authorize]
        public ActionResult Index()
        {
            ViewBag.Title = "Home";
            ViewBag.Message = "You have successfully logged into the CALRELIO belbera Forms Security Token Service.";

            return View();
        }
    }
}

/*
 * Base controller that holds the OAuth data context used by the area controllers, and provides
 * error redirection and current-user lookup on top of it.
 */
using System.Web.Mvc;
using SourceCode.Security.Identity.WebServices.Models;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Security.Identity.WebServices.DataContext;

namespace SourceCode.Security.Identity.WebServices.Controllers
{
    public class BaseController : Controller
    {
        /// <summary>
        /// Set once by the constructor; derived controllers call it directly.
        /// </summary>
        internal IOAuthDataContext _oAuthDataCtx;
        public BaseController(IOAuthDataContext oauthDataContext)
        {
            _oAuthDataCtx = oauthDataContext;
        }

        protected ActionResult RedirectToError(ErrorModel errorModel)
        {
            DevLog.Debug($"Calling {nameof(RedirectToError)}");
            DevLog.Error($"Error: {errorModel.Title}, Description: {errorModel.Description}");
            // The model is saved into the HTTP context before redirecting to Home/Error outside
            // any area, where HomeController.Error loads it back.
            errorModel.Save(HttpContext);
            return RedirectToAction("Error", "Home", new { area = "" });
        }

        public string GetCurrentUser()
        {
            return _oAuthDataCtx.GetCurrentUser();
        }
    }
}

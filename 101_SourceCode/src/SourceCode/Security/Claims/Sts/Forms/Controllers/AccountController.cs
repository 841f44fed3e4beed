using System;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace SourceCode.Security.Claims.Sts.Forms.Controllers
{
    /// <summary>
    /// The account pages of the forms token service.
    /// </summary>
    public class AccountController : Controller
    {
        /// <summary>
        /// Expires, in the response, the session cookies the request carries: the session state
        /// cookie and the federated session cookie and its chunks (FedAuth, FedAuth1, ...).
        /// </summary>
        public static void ExpireSessionCookies(HttpContextBase context)
        {
            var sessionState = WebConfigurationManager.GetSection("system.web/sessionState") as SessionStateSection;
            string sessionCookieName = sessionState?.CookieName ?? "ASP.NET_SessionId";

            foreach (string name in context.Request.Cookies.AllKeys.Where(n => n == sessionCookieName || n.StartsWith("FedAuth", StringComparison.Ordinal)).ToList())
            {
                context.Response.Cookies.Add(new HttpCookie(name, String.Empty) { Expires = DateTime.UtcNow.AddYears(-1), HttpOnly = true });
            }
        }
    }
}

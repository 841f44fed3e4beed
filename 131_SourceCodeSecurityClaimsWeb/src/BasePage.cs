using System.Configuration;
using System.Web.UI;
using System.Xml;

namespace SourceCode.Security.Claims.Web
{
    /// <summary>
    /// Base of the sign-in pages, with the reply URL checks they and the handlers share: a reply
    /// URL must be on this site's host (Claims.ValidateReplyUrl), and a reply domain is checked
    /// against the referrer (Claims.ValidateReplyUrlWithReferrer); both default to true.
    /// </summary>
    public class BasePage : Page
    {
        public static bool ValidateClaimsReplyUrl { get; } =
            XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Claims.ValidateReplyUrl"] ?? "true").ToLowerInvariant());

        public static bool ValidateClaimsReplyUrlWithReferrer { get; } =
            XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Claims.ValidateReplyUrlWithReferrer"] ?? "true").ToLowerInvariant());
    }
}

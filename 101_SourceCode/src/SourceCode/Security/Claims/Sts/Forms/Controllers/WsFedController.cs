using System;
using System.Configuration;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.Claims.Sts.Controllers;
using SourceCode.Security.Claims.Sts.Forms.Properties;
using SourceCode.Security.Claims.Web.Shared;

namespace SourceCode.Security.Claims.Sts.Forms.Controllers
{
    /// <summary>
    /// This class is responsible for accepting WS-Federation authentication requests and passing the result to the CALRELIO Security Token Service.
    /// </summary>
    public class wsFedController : WsFedControllerBase
    {
        public override ActionResult Index()
        {
            try
            {
                // Issuer name stamped on the office claims below; a missing setting leaves their
                // issuer unset rather than failing here.
                var stsName = ConfigurationManager.AppSettings["IssuerName"];

                #region UPN Well-Known

                // Assumes the signed-in principal carries a ClaimsIdentity; any other identity
                // type leaves this null and the AddClaim calls throw into the generic error
                // branch.
                var identity = User.Identity as ClaimsIdentity;
                var fqn = new FQName(User.Identity.Name);

                // Profile properties are optional: a missing key yields an empty string and that
                // claim is simply skipped.
                var user = ConnectionClass.GetUser(fqn.FQN);
                var upnUser = fqn.Label;
                var upn = user.Properties.ContainsKey("UserPrincipalName") ? user.Properties["UserPrincipalName"].ToString() : "";
                var email = user.Properties.ContainsKey("Email") ? user.Properties["Email"].ToString() : "";
                var sip = user.Properties.ContainsKey("SipAccount") ? user.Properties["SipAccount"].ToString() : "";

                if(!String.IsNullOrEmpty(upnUser))
                {
                    // Added unconditionally, so a label claim from an earlier provider is not
                    // deduplicated here.
                    identity.AddClaim(new Claim($"http://schemas.k2.com/identity/claims/securitylabelname", upnUser));
                }
                
                // This check uses IsNullOrEmpty while the office claims below use
                // IsNullOrWhiteSpace, so a whitespace-only UPN gets this claim but not the office
                // one.
                if(!String.IsNullOrEmpty(upn)) 
                {
                    // Well-Known is a set of claim types which can only have one set. If a previous IdP (ADFS, Other CALRELIO, etc) sent a claim, don't add it again.
                    if (!identity.HasClaim(x => (x.Type == @"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn")))
                    {
                        identity.AddClaim(new Claim($"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn", upn));
                    }
                }

                if (!string.IsNullOrWhiteSpace(upn))
                {
                    identity.AddClaim(new Claim("http://schemas.microsoft.com/office/2012/01/upn", upn, ClaimValueTypes.String, stsName));
                }
                if (!string.IsNullOrWhiteSpace(email))
                {
                    identity.AddClaim(new Claim("http://schemas.microsoft.com/office/2012/01/emailaddress", email, ClaimValueTypes.String, stsName));
                }
                if (!string.IsNullOrWhiteSpace(sip))
                {
                    identity.AddClaim(new Claim("http://schemas.microsoft.com/office/2012/01/sip", sip, ClaimValueTypes.String, stsName));
                }

                // If we have a security label such as "AD:corp.example", then the IDP we need will be that label.
                // If we don't have a label, like in the case of a provisioned user e.g. testuser01, then we use the SSPI security label.
                // We don't need to pure this label because we create this name internally. No need to canonicalize it properly
                var nii = ConnectionClass.GetNiiForLabel(fqn.Label, ConfigurationManager.AppSettings["IssuerName"], true);
                if (!string.IsNullOrWhiteSpace(nii))
                {
                    // Lowercased so the same provider always yields one issuer value, e.g. "AD"
                    // becomes "urn:office:idp:ad".
                    identity.AddClaim(new Claim("http://schemas.microsoft.com/office/2012/01/nameidissuer", "urn:office:idp:" + nii.ToLowerInvariant(), ClaimValueTypes.String, stsName));
                }

                #endregion

                // Optional setting; a missing or non-numeric value keeps the base class default.
                if(ConfigurationManager.AppSettings["MultiLoopCheckTimeoutInterval"] != null )
                {
                    if(Int32.TryParse(ConfigurationManager.AppSettings["MultiLoopCheckTimeoutInterval"], out int interval ))
                    {
                        TimeOutInterval = interval;
                    }
                }

                // Old session cookies are cleared before the token is issued so a previous session
                // cannot be reused.
                AccountController.ExpireSessionCookies(HttpContext);

                // Expiry in the past plus no-store keeps browsers and proxies from replaying a
                // page that carries a token.
                HttpContext.Response.Cache.SetExpires(DateTime.UtcNow.AddDays(-1));
                HttpContext.Response.Cache.SetValidUntilExpires(false);
                HttpContext.Response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
                HttpContext.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                HttpContext.Response.Cache.SetNoStore();
                
                return base.Index();
            }
            catch (ArgumentNullException)
            {
                return RedirectToAction("Index", "Error", new {h = Resources.error_IssuerNotFoundHeading, s = Resources.error_IssuerNotFoundDetail});
            }
            catch (Exception ex)
            {
                return RedirectToAction("Index", "Error", new {h = Resources.error_AuthenticationError, s = ex.Message });
            }
        }
    }
}

using System;
using System.Web;
using System.Configuration;
using System.IdentityModel.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using SourceCode.Security.Claims.Web.Properties;
using System.Linq;
using SourceCode.Security.Claims.Web.Shared;

namespace SourceCode.Security.Claims.Web
{
    public class AJAXCall : IHttpHandler
    {
        #region Declaration Section

        private const string _jsonContentType = "application/json";
        private const string _textXmlContentType = "text/xml";

        private string _contentType = string.Empty;
        #endregion

        #region IHttpHandler Members

        /// <summary>
        /// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"></see> instance.
        /// </summary>
        /// <returns>true if the <see cref="T:System.Web.IHttpHandler"></see> instance is reusable; otherwise, false.</returns>
        public bool IsReusable
        {
            // Not reusable because the response content type is held in an instance field set
            // during each request.
            get { return false; }
        }

        /// <summary>
        /// Enables processing of HTTP Web requests by a custom HttpHandler that implements the <see cref="T:System.Web.IHttpHandler"></see> interface.
        /// </summary>
        /// <param name="context">An <see cref="T:System.Web.HttpContext"></see> object that provides references to the intrinsic server objects (for example, Request, Response, Session, and Server) used to service HTTP requests.</param>
        public void ProcessRequest(HttpContext context)
        {
            string result = string.Empty;

            ProcessRequest(context, out result, true);
        }
    
        /// <summary>
        /// Each ajax page will call this, the action value will decide what method to redirect the
        /// ajax call to...
        /// </summary>
        /// <param name="context"></param>
        /// <param name="result"></param>
        /// <param name="writeResponse"></param>
        public void ProcessRequest(System.Web.HttpContext context, out string result, bool writeResponse)
        {
            // Send back an empty XML doc.
            string xmlResult = "<result/>";

            result = xmlResult;

            string action = string.Empty;

            //get the parameters
            string strIssuerName = string.Empty;
            string strRedirectUrl = string.Empty;
                    
            try
            {
                if (context != null)
                {
                    // Only POST form values are read; any other method leaves the action empty and
                    // the default "<result/>" is written.
                    if (context.Request.HttpMethod == "POST")
                    {
                        action = context.Request.Form["action"] != null ? context.Request.Form["action"] : string.Empty;

                        // IssuerName is provided along with "redirectToSTS" action
                        strIssuerName = context.Request.Form["issuerName"] != null ? context.Request.Form["issuerName"] : string.Empty;
                        strRedirectUrl = context.Request.Form["redirectUrl"] != null ? context.Request.Form["redirectUrl"] : string.Empty;
                    }
                }

                switch (action)
                {
                    case "getIssuers":
                        xmlResult = GetIssuers();
                        break;
                    case "redirectToSTS":
                        // The issuer and return url come straight from the posted form and may be
                        // empty strings.
                        xmlResult = this.RedirectToSts(strIssuerName, strRedirectUrl);
                        break;
                    default:
                        break;
                }

                result = xmlResult;
            }
            catch (Exception ex)
            {
                if (context != null)
                {
                    context.Response.StatusDescription = "ServerError: " + ex.Message;
                }

                // xmlResult is never empty here, so errors are only reported through the status
                // description and the request still gets the last result.
                if (string.IsNullOrEmpty(xmlResult))
                {
                    throw ex;
                }
            }
            finally
            {
                if (context != null && writeResponse)
                {
                    // Falls back to text/xml unless a handler switched the content type to JSON.
                    context.Response.ContentType = string.IsNullOrEmpty(this._contentType) ? _textXmlContentType : _contentType;
                    context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    context.Response.Write(xmlResult);
                    context.Response.Flush();
                }
            }

        }

        /// <summary>
        /// Calls the Claims Service to redirect the user to the STS Page for login
        /// </summary>
        /// <param name="issuerName">Issuer Name</param>
        /// <param name="returnUrl">The return Url for after the authentication process</param>
        /// <returns>A JSON object with the redirect url</returns>
        public string RedirectToSts(string issuerName, string returnUrl)
        {
            JObject jsonResult = new JObject();

            // Looks up the realm for the chosen issuer; an empty reply uri is replaced by the
            // application root before building the sign-in url.
            Realm realm = ConnectionClass.GetClaimsManagement(true).GetRealm(FederatedAuthentication.WSFederationAuthenticationModule.Realm, issuerName);
            if (string.IsNullOrEmpty(realm.ReplyUri))
            {
                realm.ReplyUri = ConnectionClass.ApplicationRoot;
            }

            // call the ClaimsManagmenet method to redirect to the proper page.
            string redirectUrl = new ConfiguredClaims(realm, true).GetSignInMessage(returnUrl);

            jsonResult.Add("redirectUrl", redirectUrl);
            // Switching to JSON here makes the finally block send application/json instead of
            // text/xml.
            _contentType = _jsonContentType;
            return jsonResult.ToString();
        }

        /// <summary>
        /// Calls the method in the claims services to return the issuers.
        /// </summary>
        /// <returns>A JSON list of the issuers</returns>
        private string GetIssuers()
        {
            JObject jsonResult = new JObject();

            JArray issuers = new JArray();

            string realmName = FederatedAuthentication.WSFederationAuthenticationModule.Realm;

            if (string.IsNullOrEmpty(realmName))
            {
                // A missing realm setting is treated as a configuration error rather than
                // returning an empty list.
                throw new ConfigurationErrorsException(Resources.ErrorRealmNotConfigured);
            }

            Realm realm = ConnectionClass.GetClaimsManagement(true).GetRealm(realmName);
            if (realm == null)
            {
                throw new ConfigurationErrorsException(string.Format(Resources.ErrorRealmNotFound, realmName));
            }

            List<Issuer> issuersList = null;

            if (realm != null)
            {
                // Only issuers flagged for login are listed; if none are flagged the response
                // holds an empty Issuers array.
                issuersList = realm.Issuers.Where(iss => iss.UseForLogin).ToList();
            }

            foreach (Issuer issuer in issuersList)
            {
                // Only the display name and issuer name are exposed to the client.
                string jsonString = JsonConvert.SerializeObject(new { Name = issuer.Name, IssuerName = issuer.IssuerName });
                issuers.Add(JObject.Parse(jsonString));
            }

            _contentType = _jsonContentType;
            jsonResult.Add("Issuers", issuers);
            return jsonResult.ToString();
        }

        #endregion
    }
}

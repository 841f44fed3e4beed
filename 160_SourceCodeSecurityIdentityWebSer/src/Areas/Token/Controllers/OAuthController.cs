/*
 * Completes an OAuth 2 authorization for a signed-in user. It takes the provider's callback,
 * reloads the saved session state, and checks that the current user is the one the token is for or
 * the originator. It then asks the data context to exchange the code for a token. Index dispatches
 * on the version id, and DoOAuthV2TokenExchange maps provider errors, missing codes and exceptions
 * onto one ErrorModel that RedirectToError stores. On success the browser goes to the saved return
 * address, or to the Authorized view when none was saved.
 */
using System;
using System.Web;
using System.Web.Mvc;
using SourceCode.Security.Identity.WebServices.Common;
using SourceCode.Security.Identity.WebServices.Models;
using SourceCode.Security.Identity.WebServices.Properties;
using SourceCode.Security.Identity.WebServices.Controllers;
using SourceCode.Security.Identity.WebServices.DataContext;
using SourceCode.Security.OAuth;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Security.Identity.WebServices.Areas.Token.Controllers
{
    /// <summary>
    /// The MVC authorization filter makes every action here require an authenticated user, which
    /// the user comparison below relies on.
    /// </summary>
    [AuthorizeAttribute]
    public class OAuthController : BaseController
    {
        #region Constructor(s)
        public OAuthController() : base(new OAuthDataContext()) { }
        public OAuthController(IOAuthDataContext oauthDataContext) : base(oauthDataContext) { }
        #endregion

        #region Public Instance Method(s)

        // GET: Token/OAuth
        public ActionResult Index(int? id)
        {
            // The provider's error and error_description query values seed the model; every error
            // path below overwrites the description.
            var errorModel = new ErrorModel(Request["error"], Request["error_description"]);

            // When the provider sent no error, the title falls back to the general token failure
            // text.
            if (string.IsNullOrWhiteSpace(errorModel.Title))
                errorModel.Title = Resources.Token_OAuth_General_Error;

            switch (id)
            {
                // Only version 2 is supported; any other or missing id gives a bad-request error.
                case 2: return DoOAuthV2TokenExchange(errorModel);
            }

            errorModel.Description = Resources.Common_BadRequest_Error;
            return RedirectToError(errorModel);
        }

        // GET: Token/OAuth/Authorized
        public ActionResult Authorized()
        {
            // Shown after a successful exchange when the session held no return address.
            return View();
        }

        #endregion

        #region Private Instance Method(s)

        private ActionResult DoOAuthV2TokenExchange(ErrorModel error)
        {
            // requestId serves as a fallback session key when state does not parse as a GUID.
            string requestId = Request["requestId"];
            string code = Request["code"];
            string state = Request["state"];

            string err = Request["error"];
            string errorDescription = Request["error_description"];
            string errorUri = Request["error_uri"];

            // A provider-reported error takes precedence, so no exchange is attempted even if a
            // code was also sent.
            if (!string.IsNullOrEmpty(err))
            {
                // A description sent by the provider is kept as it is; only a missing one is
                // replaced with local text chosen by error code.
                if (string.IsNullOrEmpty(errorDescription))
                {
                    switch (err)
                    {
                        case "invalid_request": //Client missing required parameter, invalid parameter value, parameter included more than once.
                            errorDescription = Resources.Invalid_Request_Error; break;
                        case "unauthorized_client": //Client is not authorized to request an authorization code using this method.
                            errorDescription = Resources.Unauthorized_Client_Error; break;
                        case "access_denied": //Resource Owner or authorization server denied the request.
                            errorDescription = Resources.Access_Denied_Error; break;
                        case "unsupported_response_type": //Authorization server doesn't support obtaining an authorization code using this method.
                            errorDescription = Resources.Unsupported_Response_Type_Error; break;
                        case "invalid_scope"://Requested scope is invalid, unknown, malformed.
                            errorDescription = Resources.Invalid_Scope_Error; break;
                        case "server_error"://Authorization server encountered an unexpected condition that prevented it from fulfilling the request.
                            errorDescription = Resources.Server_Error_Error; break;
                        case "temporarily_unavailable": // Authorization server is currently unable to handle the request due to temporary overloading or maintenance of the server.
                            errorDescription = Resources.Temporarily_Unavailable_Error; break;
                        // invalid_resource is handled alongside the other codes; any unlisted code
                        // gets the unknown-error text.
                        case "invalid_resource":
                            errorDescription = Resources.Invalid_Resource_Error; break;
                        default:
                            errorDescription = Resources.Unknown_Error_Error; break;
                    }
                }

                // The shown description combines the raw error code with its description through
                // the resource format string.
                error.Description = string.Format(Resources.Error_Description, err, errorDescription);
            }
            else if (string.IsNullOrEmpty(code))
            {
                // Reached when there is no error parameter and the code is absent or empty.
                error.Description = Resources.Authorize_OAuth_AuthCodeEmpty_Error;
            }
            else
            {
                DevLog.Debug($"Get {nameof(OAuthManagement)} from {nameof(ConnectionClass)}");

                try
                {
                    string returnUrl = null;
                    string originator = null;
                    string identityId = null;

                    Guid id;
                    // state is tried before requestId. When neither parses, no session is read and
                    // identityId and originator stay null, so the user check below throws and the
                    // request ends on the error page.
                    if (Guid.TryParse(state, out id) || Guid.TryParse(requestId, out id))
                    {
                        // The data context throws for an empty, unknown or expired session id, and
                        // deletes an expired session before throwing.
                        OAuthSessionState sessionState = _oAuthDataCtx.GetOAuthSessionState(id);

                        returnUrl = HttpUtility.UrlDecode(sessionState.OAuthState.ReturnUri);

                        // state is replaced with the stored session id in hyphenated form, so a
                        // session found through requestId still reaches the exchange under its own
                        // id.
                        state = sessionState.SessionId.ToString();

                        // A return_uri custom value overrides OAuthState.ReturnUri, and it is used
                        // as stored, without URL decoding.
                        if (sessionState.OAuthState.CustomValues.ContainsKey("return_uri"))
                        {
                            returnUrl = sessionState.OAuthState.CustomValues["return_uri"];
                        }

                        // K2FQN holds the identity the token is meant for, which is compared with
                        // the current user below.
                        if (sessionState.OAuthState.CustomValues.ContainsKey("K2FQN"))
                        {
                            identityId = sessionState.OAuthState.CustomValues["K2FQN"];
                        }

                        if (sessionState.OAuthState.CustomValues.ContainsKey("Originator"))
                        {
                            originator = sessionState.OAuthState.CustomValues["Originator"];
                        }
                    }

                    // The check runs before the exchange, so a mismatched user never triggers a
                    // token exchange.
                    VerifyCompletingUserIsInitiatingUser(identityId, GetCurrentUser(), originator);
                    _oAuthDataCtx.DoOAuthTokenExchange(code, state);

                    return string.IsNullOrEmpty(returnUrl) ? RedirectToAction("Authorized") : Redirect(returnUrl);
                }
                catch (Hosting.Exceptions.AuthenticationException ex)
                {
                    error.Description = ex.Message;

                    // For access-denied failures, the exception's custom data holds serialized
                    // OAuth error details. These replace the title and add the provider's
                    // description, URI and state to the model.
                    if (ex.ExceptionCode == Hosting.Exceptions.AuthExceptionCode.AccessDenied)
                    {
                        OAuthError oauthError = OAuthError.ReadXmlToObject(ex.CustomData);
                        error.Title = oauthError.Error;
                        error.InnerException = oauthError.ErrorDescription;
                        error.Uri = oauthError.ErrorUri;
                        error.State = oauthError.State;
                    }
                }
                catch (Exception ex)
                {
                    // Other failures keep only their message, for example a missing user name or a
                    // missing or expired session.
                    error.Description = ex.Message;
                }
            }
            return RedirectToError(error);
        }

        /// <summary>
        /// Allows the exchange when the completing user is either the user the token is for or the
        /// originator. All three names are required, and they are compared after trimming, ignoring
        /// case under the invariant culture.
        /// </summary>
        private void VerifyCompletingUserIsInitiatingUser(string tokenUserFqn, string completingUserFqn, string originatorFqn)
        {
            // A missing name fails outright, even when the other two would match.
            if (string.IsNullOrEmpty(tokenUserFqn) || string.IsNullOrEmpty(completingUserFqn) || string.IsNullOrEmpty(originatorFqn))
            {
                throw new Exception(Resources.InitiatingUserAndCompletingUserAndOriginatorUserRequired);
            }

            tokenUserFqn = tokenUserFqn.Trim();
            completingUserFqn = completingUserFqn.Trim();
            originatorFqn = originatorFqn.Trim();

            if (string.Compare(tokenUserFqn, completingUserFqn, StringComparison.InvariantCultureIgnoreCase) != 0 &&
                string.Compare(originatorFqn, completingUserFqn, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                // The Unauthorized code is not AccessDenied, so the caller's catch shows only this
                // message, which names the originator and the completing user.
                throw new Hosting.Exceptions.AuthenticationException(this.GetType().ToString(), String.Format(Resources.Token_Invalid, originatorFqn, completingUserFqn), Hosting.Exceptions.AuthExceptionCode.Unauthorized, "");
            }
        }

        #endregion
    }
}

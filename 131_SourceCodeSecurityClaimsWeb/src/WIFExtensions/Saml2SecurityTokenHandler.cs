/*
 * Wraps the framework's SAML 2.0 token handler so that reading, condition checks and validation
 * write a trace line when they fail. ValidateToken runs the base validation, then ClaimsHelper's
 * issue-date check, then hands the identities and the MapToWindows setting to
 * ClaimsHelper.OnValidateToken, whose result replaces them. Each override writes the UTC time and
 * the error message under the Saml2TokenHandler trace category. It then rethrows with throw;, so
 * callers get the original exception and stack.
 */
using SourceCode.Security.Claims.Web.AppFramework;
using System;
using System.Collections.ObjectModel;
using System.IdentityModel.Tokens;
using System.Diagnostics;
using System.Security.Claims;
using System.Xml;

namespace SourceCode.Security.Claims.Web.WIFExtensions
{
    public class Saml2SecurityTokenHandler : System.IdentityModel.Tokens.Saml2SecurityTokenHandler
    {
        public override ReadOnlyCollection<ClaimsIdentity> ValidateToken(SecurityToken token)
        {
            ReadOnlyCollection<ClaimsIdentity> returnValue = null;

            try
            {
                returnValue = base.ValidateToken(token);
                // The issue-date check runs only after base validation succeeds; a failure in
                // either one is traced with the token id and rethrown.
                ClaimsHelper.ValidateSamlTokenIssueDate(token);

            }

            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("{0}: An error occurred during a ValidateToken event on Token {1}, Error: {2}", DateTime.UtcNow, token.Id, ex.Message), "SourceCode.Security.Claims.Web.Saml2TokenHandler");
                throw;
            }

            // A null result skips the mapping step and is returned as is.
            if (returnValue != null)
            {
                try
                {
                    // Map the issuer name
                    returnValue = ClaimsHelper.OnValidateToken(this, token, returnValue, SamlSecurityTokenRequirement.MapToWindows);
                }

                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("{0}: An error occurred during a ValidateToken event on Token {1}, Error: {2}", DateTime.UtcNow, token.Id, ex.Message), "SourceCode.Security.Claims.Web.Saml2TokenHandler");
                    throw;
                }
            }

            return returnValue;
        }

        protected override void ValidateConditions(Saml2Conditions conditions, Boolean enforceAudienceRestriction)
        {
            // Saml2Conditions.NotOnOrAfter is nullable, so a token without that bound compares
            // false and logs nothing. An expired token only gets a warning here, and rejecting it
            // is left to the base call.
            if (DateTime.UtcNow > conditions.NotOnOrAfter)
            {
                Trace.WriteLine(string.Format("{0}: Warning: SamlCondition NotOnOrAfter has expired on ValidateConditions", DateTime.UtcNow), "SourceCode.Security.Claims.Web.Saml2TokenHandler");
            }

            try
            {
                base.ValidateConditions(conditions, enforceAudienceRestriction);
            }

            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("{0}: An error occurred during a ValidateConditions event, Error: {1}", DateTime.UtcNow, ex.Message), "SourceCode.Security.Claims.Web.Saml2TokenHandler");
                throw;
            }

        }

        public override SecurityToken ReadToken(XmlReader reader)
        {
            SecurityToken returnValue = null;

            try
            {
                returnValue = base.ReadToken(reader);
            }

            catch (Exception ex)
            {
                // No token id exists yet at parse time, so only the message is traced.
                Trace.WriteLine(string.Format("{0}: An error occurred during a ReadToken event, Error: {1}", DateTime.UtcNow, ex.Message), "SourceCode.Security.Claims.Web.Saml2TokenHandler");
                throw;
            }

            return returnValue;
        }
    }
}

/*
 * Acts as a hosted OAuth extension that reports a low-trust setup, asks for admin consent on
 * app-only authorization and never issues tokens itself. Access tokens are parsed as JWTs, either
 * to read the "oid" claim or to render the token as text. Private helpers read typed values from a
 * resource value dictionary. The class has no fields, so its members can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens.JWT;

namespace SourceCode.Security.OAuth.Extensions
{
        public class MicrosoftOnline : SourceCode.Hosting.Server.Interfaces.IOAuthExtension, SourceCode.Hosting.Server.Interfaces.IHostableType
        {
        #region IHostableType Members
        /// <summary>
        /// Init and Unload are empty because the extension keeps nothing from the host.
        /// </summary>
        public void Init(SourceCode.Hosting.Server.Interfaces.IServiceMarshalling ServiceMarshalling, SourceCode.Hosting.Server.Interfaces.IServerMarshaling ServerMarshaling)
        {
        }

        public void Unload()
        {
        }

        #endregion

        #region IOAuthExtension Members

        public bool HighTrust
        {
            get 
            { 
                return false; 
            }
        }

        public bool UseLowTrustForAppOnly
        {
            get 
            { 
                return true; 
            }
        }

        public bool IssuesUserToken
        {
            get 
            { 
                return false;
            }
        }

        public string GetAppOnlyAuthorizationEndpoint(OAuthResource oAuthResource, OAuthState oAuthState, string authorizationEndpoint)
        {
            // Appends with "&", so the endpoint must already carry a query string;
            // "...authorize?client_id=x" becomes "...authorize?client_id=x&prompt=admin_consent".
            return authorizationEndpoint + "&prompt=admin_consent";
        }
        public OAuthToken IssueToken(Guid primaryCredentialID, OAuthResource oAuthResource, string resourceAudience, bool appOnly, OAuthToken primaryOAuthToken = null)
        {
            // Do not issue tokens.
            return null;
        }

        public string GetObjectID(string accessToken)
        {
            // Any exception from parsing reaches the caller here, unlike DecodeAccessToken, which
            // catches it.
            var tokenClaims = new JWTSecurityToken(accessToken).Claims;

            // SingleOrDefault gives null when no "oid" claim exists and throws if the token
            // carries more than one.
            var oidClaim = tokenClaims.Where(c => c.Type == "oid").SingleOrDefault();
            
            if (oidClaim != null)
                return oidClaim.Value;
            
            return null;
        }        
        public string DecodeAccessToken(string accessToken)
        {
            string jsonToken = null;
            JWTSecurityToken validToken = null;
            // A blank token, or one that fails to parse, yields null instead of an exception.
            if (!String.IsNullOrWhiteSpace(accessToken))
            {
                try
                {
                    validToken = new JWTSecurityToken(accessToken);
                }
                catch { };
            }
            if (validToken is JWTSecurityToken)
            {
                jsonToken = validToken.ToString();
            }
            return jsonToken;
        }
        #endregion

        #region Private Methods

        private T GetResourceValue<T>(Dictionary<string, OAuthResourceValue> resourceValues, string key)
        {
            // This overload treats the key as required, so a missing key throws.
            return GetResourceValue<T>(resourceValues, key, true, default(T));
        }
        /// <summary>
        /// A null dictionary throws even for optional keys. A key that is present is converted with
        /// Convert.ChangeType, so "30" read as int gives 30, while "abc" throws an error naming the
        /// key. A missing optional key returns the default.
        /// </summary>
        private T GetResourceValue<T>(Dictionary<string, OAuthResourceValue> resourceValues, string key, bool required, object defaultValue)
        {
            // The default is cast before lookup, so a default that is not a T throws even when the
            // key exists.
            var returnValue = (T)defaultValue;
            OAuthResourceValue oAuthResourceValue = null;

            if (null == resourceValues)
            {
                throw new Exception(Resources.Resource_Values_Not_Found_Error);
            }
            else if (resourceValues.TryGetValue(key, out oAuthResourceValue))
            {
                try
                {
                    returnValue = (T)Convert.ChangeType(oAuthResourceValue.Value, typeof(T));
                }
                catch (Exception ex)
                {
                    throw new Exception(String.Format(Resources.Convert_Resource_Value_Error, key), ex);
                }
            }
            else if (required)
            {
                throw new Exception(String.Format(Resources.Resource_Value_Not_Found_Error, key));
            }

            return returnValue;
        }

        #endregion
    }
}

/*
 * Requests an app-only access token for Microsoft Graph with the OAuth 2.0 client-credentials
 * grant. StringConstants holds the tenant token-endpoint template and the Graph scope.
 * GetAuthorizationToken posts a form-encoded body to that endpoint, deserializes the JSON reply
 * into AadJwtToken, and has the token compute its expiration timestamp before returning it.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;

namespace Microsoft.WindowsAzure.ActiveDirectory.GraphHelper
{
    internal class StringConstants
    {
        /// <summary>
        /// {0} is replaced by the tenant name passed to GetAuthorizationToken.
        /// </summary>
        internal const string AzureADSTSURL = "https://login.microsoftonline.com/{0}/oauth2/v2.0/token";
        internal const string GraphPrincipalId = "https://graph.microsoft.com";
        internal const string DirectoryServiceURL = "https://graph.microsoft.com";
        internal const string GraphServiceVersion = "v1.0";
        /// <summary>
        /// The /.default scope asks for the application permissions already granted to the app.
        /// </summary>
        internal const string GraphServiceScope = "https://graph.microsoft.com/.default";
    }

    public static class DirectoryDataServiceAuthorizationHelper
    {
        public static AadJwtToken GetAuthorizationToken(string tenantName, string appPrincipalId, string password)
        {
            //Prepare OAuth request
            var webRequest = (HttpWebRequest)WebRequest.Create(string.Format(StringConstants.AzureADSTSURL, tenantName));

            ASCIIEncoding encoding = new ASCIIEncoding();

            string postData = "grant_type=client_credentials";
            // Every value is URL-encoded, so the body is pure ASCII and ASCIIEncoding loses
            // nothing.
            postData += "&client_id=" + HttpUtility.UrlEncode(appPrincipalId);
            postData += "&client_secret=" + HttpUtility.UrlEncode(password);
            postData += "&scope=" + HttpUtility.UrlEncode(StringConstants.GraphServiceScope);
            
            byte[] data = encoding.GetBytes(postData);

            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            // The content length must match the byte count written below.
            webRequest.ContentLength = data.Length;

            // Sending the body happens before the try block, so an error while sending propagates
            // as the original exception rather than the rewrapped one.
            using (Stream stream = webRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            try
            {
                using (WebResponse webResponse = webRequest.GetResponse())
                using (Stream str = webResponse.GetResponseStream())
                {
                    var serializer = new DataContractJsonSerializer(typeof(AadJwtToken));
                    var token = (AadJwtToken)serializer.ReadObject(str);
                    token.CalculateExpirationTimeStamp();
                    return token;
                }
            }
            catch (WebException ex)
            {
                // Both catch blocks wrap the failure in a plain Exception carrying the original
                // message text, so callers see one exception type whatever went wrong.
                throw new Exception("Unable to connect to Azure Active Directory. Error: " + ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to Azure Active Directory. Error: " + ex.Message);
            }
        }
    }
}

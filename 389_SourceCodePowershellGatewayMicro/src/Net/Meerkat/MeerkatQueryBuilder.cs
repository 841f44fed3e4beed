/*
 * Builds Meerkat gateway URIs from Constants.Api and a controller name taken from Constants, with
 * no API version segment. AppIndex has no query string. The Aad and Spo builders append tenant and
 * resource values as query parameters.
 */
using System;
using SourceCode.Powershell.GatewayMicro.Net;

namespace SourceCode.Powershell.GatewayMicro.Net.Meerkat
{
    internal static class MeerkatQueryBuilder
    {
        internal static class AppIndex
        {
            internal static Uri BuildAppIndexBaseUri(Uri baseUri)
            {
                var resolvedBaseUri = new Uri(
                    baseUri,
                    Constants.Api + "/" + Constants.MeerkatGatewayControllers.AppIndex);
                
                return resolvedBaseUri;
            }
        }
        
        internal static class Aad
        {
            internal static Uri BuildAadUri(Uri baseUri, string tenantId)
            {
                var resolvedTenantUri = new Uri(
                    baseUri,
                    Constants.Api + "/" + Constants.MeerkatGatewayControllers.Aadv1 + "/?tenantId=" + tenantId);
                
                return resolvedTenantUri;
            }    
        }
        
        internal static class Spo
        {
            internal static Uri BuildSpUri(Uri baseUri, string tenantId, string sharePointResourceId)
            {
                var resolvedTenantUri = new Uri(
                    baseUri,
                    Constants.Api + "/" + Constants.MeerkatGatewayControllers.Spv1 + 
                    "?tenantId=" + tenantId +
                    "&SharePointResourceId=" + sharePointResourceId);
                
                return resolvedTenantUri;
            }    
        }
    }
}

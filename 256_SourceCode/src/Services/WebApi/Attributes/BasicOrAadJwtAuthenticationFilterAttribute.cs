/*
 * Extends basic authentication with Azure AD bearer tokens. OnAuthorization looks for an
 * Authorization header that starts with Bearer and a space; without one, it defers to the basic
 * filter. With one, it loads the issuer and signing certificates from federation metadata, caches
 * them in static fields refreshed after 24 hours, validates the JWT against them and the
 * configured audience, and on success installs a GenericPrincipal wrapping a K2ImpersonateIdentity
 * named after the token's user. Validation failures are logged as 401 and fall back to basic
 * handling; any other exception is logged as 500 and ends the request with that status.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Metadata;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security;
using System.Web;
using System.Web.Http.Controllers;
using System.Xml;
using Elmah;
using Newtonsoft.Json;
using System.Net.Http.Formatting;
using System.Security.Principal;
using System.Threading;
using SourceCode.Client.Identities;

namespace SourceCode.Services.WebApi.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class BasicOrAadJwtAuthenticationFilterAttribute : BasicAuthenticationFilterAttribute
    {
        /// <summary>
        /// These statics are shared by every request and every instance of the attribute; MinValue
        /// forces a metadata load on first use.
        /// </summary>
        private static DateTime _stsMetadataRetrievalTime = DateTime.MinValue;
        private static List<X509SecurityToken> _signingTokens = null;
        /// <summary>
        /// Starts empty, which also triggers the first metadata load; it changes only when the
        /// metadata supplies a non-blank entity id.
        /// </summary>
        private static string _issuer = string.Empty;

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // With no bearer token, this filter defers entirely to basic authentication, and that
            // includes requests with no Authorization header at all.
            string token;
            if (!TryRetrieveToken(actionContext.Request, out token))
            {
                base.OnAuthorization(actionContext);
                return;
            }
            try
            {
                // Get Tenant Info

                string issuer;
                List<X509SecurityToken> signingTokens;
                GetTenantInformation(out issuer, out signingTokens);
                // Build the token from from the incoming JWT
                var tokenHandler = new JwtSecurityTokenHandler();
                // The audience comes from the AADAudienceURI app setting; if that setting is
                // absent, the array holds a single null.
                var validationParameters = new TokenValidationParameters()
                {
                    ValidAudiences = // Validate the Audience (aud) - list of valid audience 
                                    new string[] {
                            ConfigurationManager.AppSettings["AADAudienceURI"] }
                    ,
                    ValidIssuer = issuer,

                    IssuerSigningTokens = signingTokens,
                    SaveSigninToken = true,
                };

                SecurityToken jwtBearerToken;
                // ValidateToken throws when signature, issuer, audience or lifetime checks fail,
                // and the catch blocks below handle that; the out token is not used afterwards.
                var claimsPrincipal = tokenHandler.ValidateToken(token, validationParameters, out jwtBearerToken);
                // An unauthenticated result drops through to the base call at the end, the same as
                // a validation failure does.
                if (claimsPrincipal.Identity.IsAuthenticated)
                {
                    var userName = GetUsernameFromIdentity(claimsPrincipal.Identity);
                    // OriginalPrinciple keeps whoever was signed in before, taking HttpContext's
                    // user first and falling back to the thread principal; roles are null.
                    var newPrincipal = new GenericPrincipal(new K2ImpersonateIdentity { Name = userName, OriginalPrinciple = HttpContext.Current?.User ?? Thread.CurrentPrincipal }, null);
                    Thread.CurrentPrincipal = newPrincipal; // works in IIS
                                                            // Support HttpContext.Current.User for Non IIS hosting surfaces. Copied from System.IdentityModel.Services.FederatedAuthentication.SessionAuthenticationModule
                    if (HttpContext.Current != null)
                    {
                        HttpContext.Current.User = newPrincipal;
                    }
                    return;
                }
            }
            catch (SecurityTokenValidationException tokenEx)
            {
                // A validation failure is only logged with status 401 and no response is set, so
                // execution continues to the basic filter below.
                var err = new Error(tokenEx, HttpContext.Current);
                err.StatusCode = 401;
                ErrorLog.GetDefault(HttpContext.Current).Log(err);
            }
            catch(Exception ex)
            {
                var err = new Error(ex, HttpContext.Current);
                err.StatusCode = 500;
                ErrorLog.GetDefault(HttpContext.Current).Log(err);
                // Any other failure, including a metadata download or certificate parse error,
                // ends the request here with a 500 that carries the exception message.
                actionContext.Response = actionContext.Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
                return;
            }
            base.OnAuthorization(actionContext);
        }

        /// <summary>
        /// Takes the UPN claim first, then the first claim whose type contains userprincipalname in
        /// any case, then identity.Name; a Name that contains a backslash overrides any claim
        /// found. Finally it strips the identity provider prefix and its hash sign.
        /// </summary>
        private static string GetUsernameFromIdentity(IIdentity identity)
        {
            var userName = default(string);
            var prefix = default(string);
            if(identity is ClaimsIdentity claimsIdentity)
            {
                foreach(var claim in claimsIdentity.Claims)
                {
                    // The loop stops at the UPN claim, so an identityprovider claim listed after
                    // it is never read and no prefix is stripped.
                    if(claim.Type == ClaimTypes.Upn)
                    {
                        userName = claim.Value;
                        break;
                    }
                    // Extract the prefix claims
                    else if (claim.Type.EndsWith("identityprovider"))
                    {
                        prefix = claim.Value;
                    }
                }
                if(string.IsNullOrEmpty(userName))
                {
                    foreach(var claim in claimsIdentity.Claims)
                    {
                        // This fallback runs only when no UPN claim was found, and it takes the
                        // first matching claim.
                        if(claim.Type.IndexOf("userprincipalname", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            userName = claim.Value;
                            break;
                        }
                    }
                }
            }
            
            if(string.IsNullOrEmpty(userName))
            {
                userName = identity.Name;
            }
            // For IIS Integration, we need the users full AD\UserName claim. It will be there.
            else if(identity.Name?.Contains("\\") == true)
            {
                userName = identity.Name;
            }

            if(prefix != null)
            {
                // Removes every occurrence of the prefix followed by a hash: with prefix idp,
                // idp#bob becomes bob.
                userName = userName.Replace(prefix + "#", "");
            }    

            return userName;
        }



        /// <summary>
        /// Reads only the first Authorization value, and the scheme match is case-sensitive with
        /// exactly one space: Bearer abc yields abc, bearer abc returns false, and Bearer a b
        /// yields just a.
        /// </summary>
        private static bool TryRetrieveToken(HttpRequestMessage request, out string token)
        {
            token = null;
            if (!request.Headers.Contains("Authorization"))
            {
                return false;
            }

            var authzHeader = request.Headers.GetValues("Authorization").First();
            token = authzHeader.StartsWith("Bearer ") ? authzHeader.Split(' ')[1] : null;
            if (token == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves the metadata URL from the metadataEndpoint setting or builds it from
        /// tenantDomain. Metadata is reloaded when the cache is more than 24 hours old, the issuer
        /// is empty or no tokens are cached. Both outputs come from the static cache, so every
        /// caller receives the same list instance.
        /// </summary>
        private static void GetTenantInformation(out string issuer, out List<X509SecurityToken> signingTokens)
        {
            /**
             * tenantDomain or metadataEndpoint are required, AADAudienceURI is optional.
             * 
             * The optional metadataEndpoint is a single URI; when it is not set it is built from tenantDomain.
             */
            var metadataEndpoint = ConfigurationManager.AppSettings["metadataEndpoint"];
            if(string.IsNullOrEmpty(metadataEndpoint))
            {
                metadataEndpoint = string.Format("https://login.windows.net/{0}/federationmetadata/2007-06/federationmetadata.xml", ConfigurationManager.AppSettings["tenantDomain"]);
            }
            signingTokens = new List<X509SecurityToken>();

            //Updating STS Metadata and getting new signing tokens every 24 hours
            if (DateTime.UtcNow.Subtract(_stsMetadataRetrievalTime).TotalHours > 24 || string.IsNullOrEmpty(_issuer) || _signingTokens == null)
            {
                // Example: metadata read at 09:00 UTC is reused until more than 24 hours have
                // elapsed, so the next reload happens just after 09:00 the following day.
                EntityDescriptor entityDescriptor = (EntityDescriptor)new MetadataSerializer()
                {
                    CertificateValidationMode = X509CertificateValidationMode.None
                }.ReadMetadata(XmlReader.Create(metadataEndpoint));

                // A blank entity id keeps the previous issuer; on the first load that leaves it
                // empty, so every later call reloads the metadata.
                if (!string.IsNullOrWhiteSpace(entityDescriptor.EntityId.Id))
                {
                    _issuer = entityDescriptor.EntityId.Id;
                }

                _signingTokens = ReadSigningCertsFromMetadata(entityDescriptor);
                // The timestamp is set only after the certificates have been parsed, so a failed
                // read is retried on the next request.
                _stsMetadataRetrievalTime = DateTime.UtcNow;
            }

            issuer = _issuer;
            signingTokens = _signingTokens;
        }

        /// <summary>
        /// Takes the first STS role descriptor, and from each key whose use is signing or
        /// unspecified takes the first raw X509 data clause, turning each one into an
        /// X509SecurityToken. First throws InvalidOperationException when no such descriptor exists
        /// or a qualifying key has no raw X509 clause, and OnAuthorization turns that into a 500.
        /// </summary>
        private static List<X509SecurityToken> ReadSigningCertsFromMetadata(EntityDescriptor entityDescriptor)
        {
            var signingTokens = new List<X509SecurityToken>();

            //Get the SecurityTokenServiceDescriptor for the STS Metadata
            var stsd = entityDescriptor.RoleDescriptors.OfType<SecurityTokenServiceDescriptor>().First();

            //Extract the the KeyIdentifierClause from each KeyDescriptor object in the collection
            if (stsd != null && stsd.Keys != null)
            {
                var x509DataClauses = ((from key in stsd.Keys
                                        where key.KeyInfo != null && (key.Use == KeyType.Signing || key.Use == KeyType.Unspecified)
                                        select key.KeyInfo.OfType<X509RawDataKeyIdentifierClause>().First())).ToList<X509RawDataKeyIdentifierClause>();

                signingTokens.AddRange(from clause in x509DataClauses select new X509SecurityToken(new X509Certificate2(clause.GetX509RawData())));
            }
            else
            {
                throw new InvalidOperationException("There is no RoleDescriptor of type SecurityTokenServiceType in the metadata");
            }
            return signingTokens;
        }

    }
}

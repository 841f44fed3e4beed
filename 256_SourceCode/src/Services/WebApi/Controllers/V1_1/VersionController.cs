/*
 * Reports the API versions the controller selector supports and can derive a repeatable identifier
 * per application for each of them. The parameterless Get reads the versions from the registered
 * IHttpControllerSelector when that selector also implements IVersionStore. Get(app) reuses that
 * list and sets each VersionId to a Guid built from a SHA-1 hash of the lowercased version number
 * followed by the app name.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using SourceCode.Hosting.Client;
using SourceCode.Services.WebApi.Attributes;
using SourceCode.Services.WebApi.Controllers.Version;
using SourceCode.Services.WebApi.Models;
using ApiVersion = SourceCode.Services.WebApi.Models.ApiVersion;

namespace SourceCode.Services.WebApi.Controllers.V1_1
{
    public class VersionController : ApiController
    {
        private readonly Lazy<LicenseManagementAPI> _licenseApi;

        public VersionController(Lazy<LicenseManagementAPI> licenseApi)
        {
            _licenseApi = licenseApi;
        }

        [System.Web.Http.Description.ApiExplorerSettings(IgnoreApi = true)]
        public VersionCollection Get()
        {
            // If the registered selector does not implement IVersionStore, the cast gives null and
            // an empty collection is returned.
            var controllerSelector = GlobalConfiguration.Configuration.Services.GetService(typeof(IHttpControllerSelector)) as IVersionStore;
            VersionCollection versions = new VersionCollection();
            if (controllerSelector != null)
            {
                foreach (var controllerVersion in controllerSelector.SupportedVersions)
                {
                    versions.Add(new ApiVersion(controllerVersion));
                }
            }

            return versions;
        }

        [K2WebApiAuthenticationFilter]
        [Route(ApiConstants.ApiConst + "version/{app}")]
        [Route(ApiConstants.FedConst + "version/{app}")]
        [System.Web.Http.Description.ApiExplorerSettings(IgnoreApi = true)]
        public VersionCollection Get(string app)
        {
            var versions = Get();
            foreach (var version in versions)
            {
                var hashString = version.VersionNumber;
                // Only the version number is lowercased and app is appended as sent, so apps that
                // differ only in case get different ids; version 1.1 with app demo hashes the text
                // 1.1demo.
                hashString = hashString.ToLowerInvariant() + app;
                version.VersionId = HashIt(hashString).ToString();
            }

            return versions;
        }

        /// <summary>
        /// SHA-1 gives 20 bytes; the first 16 are written as 32 hex digits without hyphens and
        /// parsed as a Guid, so the same text always yields the same Guid.
        /// </summary>
        private Guid HashIt(string toHash)
        {
            var cryptography = SHA1.Create();
            var bytes = Encoding.Default.GetBytes(toHash);
            var hashed = cryptography.ComputeHash(bytes);
            
            return new Guid(BitConverter.ToString(hashed.Take(16).ToArray()).Replace("-", ""));
        }
    }
}

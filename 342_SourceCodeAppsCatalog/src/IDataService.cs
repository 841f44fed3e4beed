/*
 * Declares the calls made to the app catalog service and gives no behaviour of its own. Every
 * async call takes a caller-supplied HttpClient, so the caller owns that client and its lifetime.
 * Most calls also take the access key, identifier and tenant id. Results come back as App or
 * AppImage objects, Guids, or raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace SourceCode.Apps.Catalog
{
    public interface IDataService
    {
        /// <summary>
        /// There is no thumbprint parameter, so the value to match must come from the
        /// implementation's own state.
        /// </summary>
        IEnumerable<X509Certificate2> FindCertificateByThumbprint();

        /// <summary>
        /// The owner and info parameters are optional and default to null.
        /// </summary>
        Task<IEnumerable<App>> GetAppsAsync(HttpClient client, string platform, string platformVersion, Guid platformType, Guid platformTypeKey, Guid accessKey, string identifier, string tenantId, string owner = null, string info = null);

        Task<App> GetAppDetailsAsync(HttpClient client, Guid appDetailId, Guid accessKey, string identifier, string tenantId);

        Task<Guid> RecordAcquisitionAsync(HttpClient client, Guid appDetailId, string identifier, string tenantId, string info);

        Task RecordAcquisitionDataAsync(HttpClient client, Guid auditId, string info, string actionResult, string errorMessage);

        Task<Guid> GetAppIdFromRegisteredAppIdAsync(HttpClient client, Guid registeredAppId, string platformInfo, string versionInfo, Guid accessKey, string identifier, string tenantId);

        Task<IEnumerable<AppImage>> GetAppImagesAsync(HttpClient client, Guid appDetailId, Guid accessKey, string identifier, string tenantId);

        /// <summary>
        /// Both download calls return the whole payload as one in-memory byte array.
        /// </summary>
        Task<byte[]> DownloadAsync(HttpClient client, Guid appDetailId, Guid accessKey, string identifier, string tenantId);

        Task<byte[]> DownloadAppAdditionalContentAsync(HttpClient client, Guid appDetailId, Guid accessKey, string identifier, string tenantId);

        Task<App> GetAdditionalContentDetailsAsync(HttpClient client, Guid appDetailId, Guid accessKey, string identifier, string tenantId);

        /// <summary>
        /// WebRequestHandler is the desktop HttpClient handler and can carry client certificates,
        /// such as those returned by FindCertificateByThumbprint.
        /// </summary>
        WebRequestHandler GetHandler();
    }
}

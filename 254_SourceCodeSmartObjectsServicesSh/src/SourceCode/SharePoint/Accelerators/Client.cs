using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;

namespace SourceCode.SharePoint.Accelerators
{
    /// <summary>
    /// Calls the accelerator catalog service at its base uri, offering the certificate of the
    /// machine's root store with the given thumbprint; each call is waited for and its JSON answer
    /// read.
    /// </summary>
    public sealed class Client : IDisposable
    {
        private readonly HttpClient client;

        public Client(Uri baseUri, string thumbprint)
        {
            if (string.IsNullOrWhiteSpace(thumbprint))
                throw new ArgumentNullException(nameof(thumbprint));

            var handler = new WebRequestHandler { ClientCertificateOptions = ClientCertificateOption.Manual, UseDefaultCredentials = true };
            using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.OpenExistingOnly);
                var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                if (certificates.Count == 0)
                    throw new InvalidOperationException("No certificate with thumbprint " + thumbprint + " in the machine's root store.");
                handler.ClientCertificates.AddRange(certificates);
            }
            this.client = new HttpClient(handler) { BaseAddress = baseUri };
        }

        public IEnumerable<Accelerator> GetAccelerators(int? listTemplateId, int? vendorType)
        {
            return Get<List<Accelerator>>("api/accelerators/getaccelerators?listTemplateId=" + listTemplateId + "&vendorType=" + vendorType);
        }

        public AcceleratorDetail GetAcceleratorDetails(int appId)
        {
            return Get<AcceleratorDetail>("api/accelerators/getacceleratordetails?appId=" + appId);
        }

        public IEnumerable<AcceleratorImage> GetAcceleratorImages(int appId)
        {
            return Get<List<AcceleratorImage>>("api/accelerators/getacceleratorimages?appId=" + appId);
        }

        public IEnumerable<TemplateType> GetTemplateTypes()
        {
            return Get<List<TemplateType>>("api/accelerators/gettemplatetypes");
        }

        /// <summary>
        /// Downloads the accelerator's package; appData receives it as base64.
        /// </summary>
        public void Download(int appId, out string appData)
        {
            var response = this.client.GetAsync("api/accelerators/download?appId=" + appId).Result;
            response.EnsureSuccessStatusCode();
            appData = Convert.ToBase64String(response.Content.ReadAsByteArrayAsync().Result);
        }

        public int GetAlternateAppCount(int? vendorType)
        {
            return Get<int>("api/accelerators/getalternateappcount?vendorType=" + vendorType);
        }

        /// <summary>
        /// Records an installation of the accelerator on a site's list; returns the audit's id.
        /// </summary>
        public int RecordAudit(int appId, string tenant, string siteUrl, string listName, string listType)
        {
            return Post<int>("api/audit/recordaudit", new { AppId = appId, Tenant = tenant, SiteUrl = siteUrl, ListName = listName, ListType = listType });
        }

        public bool RecordAuditData(int auditId, List<AuditData> auditData)
        {
            return Post<bool>("api/audit/recordauditdata?auditId=" + auditId, auditData);
        }

        private T Get<T>(string requestUri)
        {
            return Read<T>(this.client.GetAsync(requestUri).Result);
        }

        private T Post<T>(string requestUri, object body)
        {
            return Read<T>(this.client.PostAsync(requestUri, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result);
        }

        private static T Read<T>(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
        }

        public void Dispose()
        {
            this.client.Dispose();
        }
    }
}

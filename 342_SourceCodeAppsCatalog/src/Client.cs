namespace SourceCode.Apps.Catalog
{
	using System;
	using System.Collections.Generic;
	using System.Net.Http;

	/// <summary>
	/// Calls the catalog service for the broker: one HttpClient, built from the data service's
	/// certificate handler, for the life of the client, and each call waited for.
	/// </summary>
	public sealed class Client : IDisposable
	{
		private readonly IDataService service;
		private readonly HttpClient client;

		/// <summary>
		/// Initializes a new instance of the <see cref="Client"/> class with the catalog's base uri
		/// and the thumbprint of the certificate to send.
		/// </summary>
		public Client(Uri baseUri, string thumbprint)
		{
			this.service = new DataService(baseUri, thumbprint);
			this.client = HttpClientFactory.Create(this.service.GetHandler());
		}

		public IEnumerable<App> GetApps(string platform, string platformVersion, Guid platformType, Guid platformTypeKey, Guid accessKey, string identifier, string tenantId, string owner, string info)
		{
			return this.service.GetAppsAsync(this.client, platform, platformVersion, platformType, platformTypeKey, accessKey, identifier, tenantId, owner, info).Result;
		}

		public App GetAppDetails(Guid appDetailId, Guid accessKey, string identifier, string tenantId)
		{
			return this.service.GetAppDetailsAsync(this.client, appDetailId, accessKey, identifier, tenantId).Result;
		}

		public Guid GetAppIdFromRegisteredAppId(Guid registeredAppId, string platformInfo, string versionInfo, Guid accessKey, string identifier, string tenantId)
		{
			return this.service.GetAppIdFromRegisteredAppIdAsync(this.client, registeredAppId, platformInfo, versionInfo, accessKey, identifier, tenantId).Result;
		}

		/// <summary>
		/// Downloads the package; content receives it as base64, the form the broker's file
		/// property takes.
		/// </summary>
		public byte[] Download(Guid appDetailId, ref string content, Guid accessKey, string identifier, string tenantId)
		{
			byte[] package = this.service.DownloadAsync(this.client, appDetailId, accessKey, identifier, tenantId).Result;
			content = Convert.ToBase64String(package);
			return package;
		}

		/// <summary>
		/// Downloads the additional content; content receives it as base64.
		/// </summary>
		public byte[] DownloadAdditionalContent(Guid appDetailId, ref string content, Guid accessKey, string identifier, string tenantId)
		{
			byte[] data = this.service.DownloadAppAdditionalContentAsync(this.client, appDetailId, accessKey, identifier, tenantId).Result;
			content = Convert.ToBase64String(data);
			return data;
		}

		public App GetAdditionalContentDetails(Guid appDetailId, Guid accessKey, string identifier, string tenantId)
		{
			return this.service.GetAdditionalContentDetailsAsync(this.client, appDetailId, accessKey, identifier, tenantId).Result;
		}

		public Guid RecordAcquisition(Guid appDetailId, string identifier, string tenantId, string info)
		{
			return this.service.RecordAcquisitionAsync(this.client, appDetailId, identifier, tenantId, info).Result;
		}

		public void RecordAcquisitionData(Guid auditId, string info, string actionResult, string errorMessage)
		{
			this.service.RecordAcquisitionDataAsync(this.client, auditId, info, actionResult, errorMessage).Wait();
		}

		public void Dispose()
		{
			this.client.Dispose();
		}
	}
}

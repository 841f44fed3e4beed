/*
 * Internal request body for SharePoint provider settings: a site URL, a tenant Guid, a resource
 * id, and a service timeout in milliseconds.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using System;
	using Newtonsoft.Json;

	[JsonObject("SetSpoProviderConfigRequest")]
	internal struct SetSpoProviderConfigRequest
	{
		private const string ElementName = "SetSpoProviderConfigRequest";

		[JsonProperty(Order = 0, PropertyName = "SiteUrl")]
		internal string SiteUrl { get; private set; }

		[JsonProperty(Order = 1, PropertyName = "TenantId")]
		internal Guid TenantId { get; private set; }

		[JsonProperty(Order = 2, PropertyName = "SharePointResourceId")]
		internal string SharePointResourceId { get; private set; }

		/// <summary>
		/// NullValueHandling.Ignore never applies to a plain int, so a timeout of 0 is still
		/// written as 0. The setting does not drop it.
		/// </summary>
		[JsonProperty(Order = 3, PropertyName = "ServiceTimeoutMilliseconds", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		internal int ServiceTimeoutMilliseconds { get; private set; }

		internal SetSpoProviderConfigRequest(string siteUrl, Guid tenantId, string sharePointResourceid, int serviceTimoutMilliseconds)
		{
			SiteUrl = siteUrl;
			TenantId = tenantId;
			SharePointResourceId = sharePointResourceid;
			ServiceTimeoutMilliseconds = serviceTimoutMilliseconds;
		}

		/// <summary>
		/// This is the same as the four-argument constructor called with 0 for the timeout. Calling
		/// this() first lets the auto-properties be assigned.
		/// </summary>
		internal SetSpoProviderConfigRequest(string siteUrl, Guid tenantId, string sharePointResourceid) : this()
		{
			SiteUrl = siteUrl;
			TenantId = tenantId;
			SharePointResourceId = sharePointResourceid;
			ServiceTimeoutMilliseconds = 0;
		}
	}
}

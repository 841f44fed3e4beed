/*
 * Json.NET response model holding three string fields of a SharePoint provider config, written in
 * the order SiteUrl, TenantId, SharePointResourceId.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using Newtonsoft.Json;

	[JsonObject("GetSpoProviderConfigResponse")]
	public sealed class GetSpoProviderConfigResponse
	{
		private const string ElementName = "GetSpoProviderConfigResponse";

		[JsonProperty(Order = 0, PropertyName = "SiteUrl")]
		public string SiteUrl { get; set; }

		/// <summary>
		/// This is kept as a string here, while the matching set request types the tenant id as a
		/// Guid.
		/// </summary>
		[JsonProperty(Order = 1, PropertyName = "TenantId")]
		public string TenantId { get; set; }

		[JsonProperty(Order = 2, PropertyName = "SharePointResourceId")]
		public string SharePointResourceId { get; set; }

		public GetSpoProviderConfigResponse()
		{

		}

		/// <summary>
		/// This constructor is internal, so only this assembly builds filled instances. Json.NET
		/// uses the public empty constructor.
		/// </summary>
		internal GetSpoProviderConfigResponse(string siteUrl, string tenantId, string sharePointResourceId)
		{
			SiteUrl = siteUrl;
			TenantId = tenantId;
			SharePointResourceId = sharePointResourceId;
		}
	}
}

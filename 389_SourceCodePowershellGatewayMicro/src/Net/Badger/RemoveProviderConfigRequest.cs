/*
 * Internal request body with one RemoveIdentities flag.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using Newtonsoft.Json;

	[JsonObject("RemoveProviderConfigRequest")]
	internal struct RemoveProviderConfigRequest
	{
		private const string ElementName = "RemoveProviderConfigRequest";

		/// <summary>
		/// The property is internal, yet Json.NET still writes it because of the attribute.
		/// </summary>
		[JsonProperty(Order = 0, PropertyName = "RemoveIdentities")]
		internal bool RemoveIdentities { get; set; }

		internal RemoveProviderConfigRequest(bool removeIdentities)
		{
			RemoveIdentities = removeIdentities;
		}
	}
}

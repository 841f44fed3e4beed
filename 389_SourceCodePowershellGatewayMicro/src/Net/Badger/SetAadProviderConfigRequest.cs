/*
 * Internal request body that holds one Guid.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using System;
	using Newtonsoft.Json;

	[JsonObject("SetAadProviderConfigRequest")]
	internal struct SetAadProviderConfigRequest
	{
		private const string ElementName = "SetAadProviderConfigRequest";

		/// <summary>
		/// The tenant Guid is sent under the JSON name Domain, in its hyphenated text form.
		/// </summary>
		[JsonProperty(Order = 0, PropertyName = "Domain")]
		internal Guid AadTenantId { get; set; }

		internal SetAadProviderConfigRequest(Guid aadTenantId)
		{
			AadTenantId = aadTenantId;
		}
	}
}

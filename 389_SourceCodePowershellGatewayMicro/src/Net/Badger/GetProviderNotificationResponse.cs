// ReSharper disable once CheckNamespace
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using Newtonsoft.Json;

	[JsonObject("SetProviderNotifyResponse")]
	public sealed class GetProviderNotificationResponse
	{
		private const string ElementName = "SetProviderNotifyResponse";

		/// <summary>
		/// This is read and written under the name Email. Json.NET builds the object through the
		/// public parameterless constructor and then sets this property.
		/// </summary>
		[JsonProperty(Order = 0, PropertyName = "Email")]
		public string Email { get; set; }

		public GetProviderNotificationResponse()
		{

		}
	}
}

/*
 * Internal request body carrying one email address under the key Email.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using Newtonsoft.Json;

	[JsonObject("SetProviderNotificationRequest")]
	internal struct SetProviderNotificationRequest
	{
		private const string ElementName = "SetProviderNotificationRequest";

		[JsonProperty(Order = 0, PropertyName = "Email")]
		internal string Email { get; private set; }

		/// <summary>
		/// Calling this() zero-initializes the struct before the property is assigned.
		/// </summary>
		internal SetProviderNotificationRequest(string email) : this()
		{
			Email = email;
		}
	}
}

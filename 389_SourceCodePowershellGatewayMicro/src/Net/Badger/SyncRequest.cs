/*
 * Internal request body with one SkipDeleted flag.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using Newtonsoft.Json;

	[JsonObject("SyncRequest")]
	internal struct SyncRequest
	{
		private const string ElementName = "SyncRequest";

		/// <summary>
		/// The property is internal, yet Json.NET writes it because of the attribute.
		/// </summary>
		[JsonProperty(Order = 0, PropertyName = "SkipDeleted")]
		internal bool SkipDeleted { get; set; }

		internal SyncRequest(bool skipDeleted)
		{
			SkipDeleted = skipDeleted;
		}
	}
}

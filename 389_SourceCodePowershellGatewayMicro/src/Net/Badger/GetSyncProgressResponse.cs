/*
 * Json.NET response model for a sync progress snapshot: when it was taken, its status, a
 * description, and counts of identities, properties and links.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using System;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[JsonObject("GetSyncProgressResponse")]
	public sealed class GetSyncProgressResponse
	{
		private const string ElementName = "GetSyncProgressResponse";

		[JsonProperty(PropertyName = "Timestamp")]
		public DateTime Timestamp { get; set; }
		/// <summary>
		/// StringEnumConverter reads and writes the status as its member name rather than its
		/// number. Text that names no SyncProgressStatus member makes deserialization fail.
		/// </summary>
		[JsonProperty(PropertyName = "Status")]
		[JsonConverter(typeof(StringEnumConverter))]
		public SyncProgressStatus Status { get; set; }
		[JsonProperty(PropertyName = "Description")]
		public string Description { get; set; }
		/// <summary>
		/// The three counts use lower-camel JSON names, unlike the other properties of this type.
		/// </summary>
		[JsonProperty(PropertyName = "identityCount")]
		public int IdentityCount { get; set; }
		[JsonProperty(PropertyName = "propertyCount")]
		public int PropertyCount { get; set; }
		[JsonProperty(PropertyName = "linkCount")]
		public int LinkCount { get; set; }

		public GetSyncProgressResponse()
		{

		}

		internal GetSyncProgressResponse(DateTime timestamp, SyncProgressStatus status, string description, int identityCount, int propertyCount, int linkCount)
		{
			Timestamp = timestamp;
			Status = status;
			Description = description;
			IdentityCount = identityCount;
			PropertyCount = propertyCount;
			LinkCount = linkCount;
		}
	}
}

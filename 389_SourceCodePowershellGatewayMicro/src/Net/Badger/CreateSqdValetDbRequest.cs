/*
 * Request body that carries only an elastic pool name and is serialized with Json.NET.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using Newtonsoft.Json;

	[JsonObject("CreateSqdValetDbRequest")]
	public class CreateSqdValetDbRequest
	{
		private const string ElementName = "CreateSqdValetDbRequest";

		/// <summary>
		/// Required.Default lets the key be missing or null when read. The attribute lets Json.NET
		/// reach the private setter.
		/// </summary>
		[JsonProperty("ElasticPoolName", Order = 0, Required = Required.Default)]
		public string ElasticPoolName { get; private set; }

		public CreateSqdValetDbRequest(string elasticPoolName)
		{
			ElasticPoolName = elasticPoolName;
		}
	}
}

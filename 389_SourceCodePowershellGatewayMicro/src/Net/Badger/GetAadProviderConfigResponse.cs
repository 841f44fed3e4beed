/*
 * Json.NET response model with a single Domain string.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using Newtonsoft.Json;

	[JsonObject("GetAadProviderConfigResponse")]
	public sealed class GetAadProviderConfigResponse
	{
		private const string ElementName = "GetAadProviderConfigResponse";

		/// <summary>
		/// The attribute lets Json.NET fill this through the private setter after using the public
		/// empty constructor.
		/// </summary>
		[JsonProperty]
		public string Domain { get; private set; }

		public GetAadProviderConfigResponse()
		{

		}

		internal GetAadProviderConfigResponse(string domain)
		{
			Domain = domain;
		}
	}
}

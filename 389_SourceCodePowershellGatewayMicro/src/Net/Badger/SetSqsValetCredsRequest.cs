/*
 * Public request body with an admin login and password, written in that order.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using Newtonsoft.Json;

	[JsonObject("SqsValetSetCredsRequest")]
	public struct SetSqsValetCredsRequest
	{
		private const string ElementName = "SqsValetSetCredsRequest";

		/// <summary>
		/// This key must appear when read but may be null. AdminPassword uses Default, so it may be
		/// absent altogether.
		/// </summary>
		[JsonProperty("AdminLogin", Order = 0, Required = Required.AllowNull)]
		public string AdminLogin { get; private set; }

		[JsonProperty("AdminPassword", Order = 1, Required = Required.Default)]
		public string AdminPassword { get; private set; }

		public SetSqsValetCredsRequest(string adminLogin, string adminPassword)
		{
			AdminLogin = adminLogin;
			AdminPassword = adminPassword;
		}
	}
}

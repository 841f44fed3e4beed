/*
 * Public request body with a user name and password, plus a shared Empty instance.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using System.Runtime.InteropServices;
	using Newtonsoft.Json;

	[StructLayout(LayoutKind.Auto)]
	[JsonObject("SetSqdValetCredsRequest")]
	public struct SetSqdValetCredsRequest
	{
		private const string ElementName = "SetSqdValetCredsRequest";

		/// <summary>
		/// Empty is the default struct, with both fields null. Because it is a struct, every read
		/// of Empty hands back a copy.
		/// </summary>
		public static SetSqdValetCredsRequest Empty { get; } = new SetSqdValetCredsRequest();

		/// <summary>
		/// AllowNull means the key must be present when read, though null is accepted there, as in
		/// Empty.
		/// </summary>
		[JsonProperty("UserName", Order = 1, Required = Required.AllowNull)]
		public string UserName { get; private set; }

		[JsonProperty("UserPassword", Order = 2, Required = Required.Default)]
		public string UserPassword { get; private set; }

		internal SetSqdValetCredsRequest(string userName, string userPassword)
		{
			UserName = userName;
			UserPassword = userPassword;
		}
	}
}

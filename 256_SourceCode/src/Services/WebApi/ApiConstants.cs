namespace SourceCode.Services.WebApi
{
	/// <summary>
	/// The route prefixes every controller is served under: "api/" for basic and token callers,
	/// "fed/" for federated (claims) sign-in, as the icon routes spell them.
	/// </summary>
	public static class ApiConstants
	{
		public const string ApiConst = "api/";
		public const string FedConst = "fed/";
	}
}

/*
 * Holds Swagger document settings, configuration setting key names and fixed error message text
 * for the API; all but InvalidGuidMessage are internal to the assembly.
 */
#pragma warning disable S3442, S4414
#pragma warning disable CS1591
// ReSharper disable once CheckNamespace
namespace SourceCode.Configuration.Api.Constants
{
	public static class ServiceConstants
	{
		internal const string Version = "v1";

		internal const string Title = "Configuration API";

		internal const string SwaggerEndpoint = "/swagger/v1/swagger.json";

		internal const string SwaggerRoutePrefix = "";

		internal const string DescriptionTemplate = "CALRELIO Configuration API for the current environment";

		internal const string ConnectionstringSetting = "K2ConnectionString";

		internal const string PollIntervalSetting = "PollIntervalInMinutes";

		internal const string SecurityProtocolSetting = "SecurityProtocolType";

		/// <summary>
		/// Sent as the 400 body by controller actions when a route GUID equals default(Guid).
		/// </summary>
		public const string InvalidGuidMessage = "Ensure a valid GUID is specified.";

		internal const string InvalidControllerMessage = "A valid RepositoryFactory should be supplied";
	}
}

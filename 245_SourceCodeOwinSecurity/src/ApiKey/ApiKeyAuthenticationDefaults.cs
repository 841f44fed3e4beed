/*
 * Supplies the name "ApiKey", which ApiKeyAuthenticationOptions passes to
 * CoreAuthenticationOptions as its audience.
 */
namespace SourceCode.Owin.Security.ApiKey
{
	public static class ApiKeyAuthenticationDefaults
	{
		public const string AuthenticationScheme = nameof(ApiKey);
	}
}

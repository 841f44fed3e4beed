/*
 * Defines "Bearer", the standard scheme name for OAuth2 bearer tokens.
 */
namespace SourceCode.Owin.Security.OAuth2
{
	public static class OAuth2AuthenticationDefaults
	{
		public const string AuthenticationScheme = "Bearer";
	}
}

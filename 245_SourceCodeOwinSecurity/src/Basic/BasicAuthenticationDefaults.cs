/*
 * Supplies "Basic", which BasicAuthenticationOptions passes to CoreAuthenticationOptions as its
 * audience.
 */
namespace SourceCode.Owin.Security.Basic
{
	public static class BasicAuthenticationDefaults
	{
		public const string AuthenticationScheme = nameof(Basic);
	}
}

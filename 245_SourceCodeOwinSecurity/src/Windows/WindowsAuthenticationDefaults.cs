/*
 * Defines "Windows", the default argument WindowsAuthenticationOptions passes to its base as
 * audience.
 */
namespace SourceCode.Owin.Security.Windows
{
	public class WindowsAuthenticationDefaults
	{
		public const string AuthenticationScheme = "Windows";
	}
}

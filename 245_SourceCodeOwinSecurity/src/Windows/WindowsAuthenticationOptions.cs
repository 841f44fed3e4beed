/*
 * Core options; the optional argument, "Windows" by default, becomes the base audience.
 */
using Microsoft.Owin;

namespace SourceCode.Owin.Security.Windows
{
	public class WindowsAuthenticationOptions
		: CoreAuthenticationOptions
	{
		public WindowsAuthenticationOptions(string authenticationType = Windows.WindowsAuthenticationDefaults.AuthenticationScheme)
			: base(authenticationType)
		{
		}
	}
}

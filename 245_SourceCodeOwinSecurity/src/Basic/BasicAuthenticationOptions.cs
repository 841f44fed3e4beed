/*
 * Core options with the audience fixed to "Basic"; the validation delegate is inherited from
 * CoreAuthenticationOptions.
 */
using Microsoft.Owin;

namespace SourceCode.Owin.Security.Basic
{
	public class BasicAuthenticationOptions : CoreAuthenticationOptions
	{
		public BasicAuthenticationOptions()
			: base(BasicAuthenticationDefaults.AuthenticationScheme)
		{
		}
	}
}

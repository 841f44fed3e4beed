/*
 * Core options with the audience fixed to "ApiKey"; the validation delegate is inherited from
 * CoreAuthenticationOptions.
 */
using Microsoft.Owin;

namespace SourceCode.Owin.Security.ApiKey
{
	public class ApiKeyAuthenticationOptions : CoreAuthenticationOptions
	{
		public ApiKeyAuthenticationOptions() : base(ApiKeyAuthenticationDefaults.AuthenticationScheme)
		{
		}
	}
}

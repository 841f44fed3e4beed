/*
 * Finds the site holding the application named by the base value, passing an empty second
 * argument.
 */
using SourceCode.Install.Web;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	public class SiteWithWebApp : Resolver
	{
		protected override string GetValue()
		{
			return Website.FindSiteContainingApplication(base.GetValue(), string.Empty);
		}
	}
}

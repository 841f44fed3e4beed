/*
 * Maps the base value to its application's app pool, then returns that pool's user.
 */
using SourceCode.Install.Web;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	public class GetUserForWebApp : Resolver
	{
		protected override string GetValue()
		{
			return Website.GetUserForAppPool(Website.GetAppPoolForApplication(base.GetValue()));
		}
	}
}

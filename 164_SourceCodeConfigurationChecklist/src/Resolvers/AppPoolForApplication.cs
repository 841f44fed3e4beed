/*
 * Returns the app pool assigned to the application named by the base value.
 */
using SourceCode.Install.Web;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	public class AppPoolForApplication : Resolver
	{
		protected override string GetValue()
		{
			return Website.GetAppPoolForApplication(base.GetValue());
		}
	}
}

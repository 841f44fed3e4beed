/*
 * Passes the base resolver's value to AppPool.AppPoolExists and returns the result as text.
 */
using SourceCode.Install.Web;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	public class AppPoolExists : Resolver
	{
		protected override string GetValue()
		{
			return SourceCode.Install.Web.AppPool.AppPoolExists(base.GetValue()).ToString();
		}
	}
}

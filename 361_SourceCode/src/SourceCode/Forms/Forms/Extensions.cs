/*
 * Marks an ASP.NET response uncacheable: it expired a day ago, all caches must revalidate it, and
 * no-cache plus no-store make browsers and proxies refetch it.
 */
using System;
using System.Web;

namespace SourceCode.Forms.Forms
{
	internal static class Extensions
	{
		internal static void NoCache(this HttpResponse httpResponse)
		{
			httpResponse.Cache.SetExpires(DateTime.UtcNow.AddDays(-1));
			httpResponse.Cache.SetValidUntilExpires(false);
			httpResponse.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
			httpResponse.Cache.SetCacheability(HttpCacheability.NoCache);
			httpResponse.Cache.SetNoStore();
		}
	}
}

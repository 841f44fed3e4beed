/*
 * Implements ICacheUtility by forwarding each call unchanged to the static Cache method of the
 * same name, so locale, event and controller expiries can be invoked through the interface.
 */
using SourceCode.Forms.Management.ObjectModel;
using SourceCode.Forms.Runtime;

namespace SourceCode.Forms.Caching
{
	public class CacheWrapper : ICacheUtility
	{
		public void ExpireDefaultLocale()
		{
			Cache.ExpireDefaultLocale();
		}

		public void ExpireSupportedLocales()
		{
			Cache.ExpireSupportedLocales();
		}

		public void ExpireUserLocales()
		{
			Cache.ExpireUserLocales();
		}

		public void ExpireSystemFallbackLocale()
		{
			Cache.ExpireSystemFallbackLocale();
		}

		public void ExpireEvents()
		{
			Cache.ExpireEvents();
		}

		public void ExpireControllers()
		{
			Cache.ExpireControllers();
		}
	}
}

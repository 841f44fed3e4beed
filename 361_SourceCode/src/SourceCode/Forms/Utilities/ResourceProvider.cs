/*
 * Fetches global or local ASP.NET resource objects through HttpContext and casts them to T; a
 * mismatched type makes the cast throw.
 */
using System.Web;

using SourceCode.Framework;

namespace SourceCode.Forms.Utilities
{
	public class ResourceProvider : IResourceProvider
	{
		public T GetGlobalResourceValue<T>(string resourceFile, string resourceKey)
		{
			return (T)HttpContext.GetGlobalResourceObject(resourceFile, resourceKey);
		}

		public T GetLocalResourceValue<T>(string resourceFile, string resourceKey)
		{
			return (T)HttpContext.GetLocalResourceObject(resourceFile, resourceKey);
		}
	}
}

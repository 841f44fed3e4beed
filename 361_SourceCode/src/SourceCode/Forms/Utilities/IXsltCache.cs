using System;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// A cache of transformed XSLT output by key, as HttpRuntimeCacheAdapter keeps it in the ASP.NET cache.
    /// </summary>
    public interface IXsltCache
    {
        string Get(string key);

        void Set(string key, string value, DateTime absoluteExpiration);

        void Set(string key, string value, string dependencyFile, DateTime absoluteExpiration);

        void Remove(string key);
    }
}

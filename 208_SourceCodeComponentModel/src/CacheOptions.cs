using System;

namespace SourceCode.ComponentModel
{
    [Flags]
    public enum CacheOptions
    {
        /// <summary>
        /// There is no zero member; both options together give 3.
        /// </summary>
        EnableCaching = 1,
        SearchExternalContext = 2,
        /// <summary>
        /// Caches what the external context gives, for as long as the cache lives.
        /// </summary>
        Permanent = EnableCaching | SearchExternalContext,
        /// <summary>
        /// Caches only what is added to it, until it is expired.
        /// </summary>
        NeverExpire = EnableCaching
    }
}

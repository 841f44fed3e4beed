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
        SearchExternalContext = 2
    }
}

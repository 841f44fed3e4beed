using System.Collections.Generic;
using System.Linq;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;

namespace SourceCode.Sync.Core.Extensions
{
    /// <summary>
    /// Picks out of an identity's flattened properties those that fill its core fields.
    /// </summary>
    public static class IdentityPropertyExtensions
    {
        /// <summary>
        /// The properties mapped to a core property; custom ones (CoreProperty.None) are left out.
        /// </summary>
        public static IEnumerable<IdentityProperty> GetCoreProperties(this IEnumerable<IdentityProperty> properties)
        {
            return properties.Where(p => p.CoreProperty != CoreProperty.None);
        }
    }
}

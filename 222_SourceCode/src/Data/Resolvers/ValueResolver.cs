using SourceCode.Framework.Data;

namespace SourceCode.Data.Resolvers
{
    /// <summary>
    /// This resolve acts as a general resolver for all simple values that the server items might need, and which do not really 
    /// need to be resolved by a Real resolver.  In fact if all values were to be stored with this resolver, and no xml was to 
    /// be used, then no other resolvers external to the server need be called.
    /// </summary>
    public class ValueResolver : RuntimeDataResolverBase
    {
        public static string ValueResolverGuid = "DB63807F-ABE4-4913-BD24-235EF82C7122";

        public override string Id
        {
            get { return ValueResolverGuid; }
        }

        public override object OnGetValue(string data)
        {
            // Keyed by data hash plus instance hash, so the cached form reflects IsList as set
            // when first resolved; a later change of IsList on the same instance does not rebuild
            // it.
            int hashCode = data.GetHashCode() + GetHashCode();

            if (!ResolverManager.Cache.ContainsKey(hashCode))
            {
                // A list request wraps the whole text as one element; no splitting happens here.
                if (IsList)
                    ResolverManager.Cache[hashCode] = new string[] { data };
                else
                    ResolverManager.Cache[hashCode] = data;
            }

            return ResolverManager.Cache[hashCode];
        }
    }
}

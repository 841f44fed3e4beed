/*
 * Declares a sealed resolver with a protected constructor that ignores its assembly argument; the
 * static Instance method returns null.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Filters {
    using System.Reflection;

    public sealed class FilterTypeResolver {
        protected FilterTypeResolver(Assembly assembly) {
        }

        public static FilterTypeResolver Instance(Assembly assembly) {
            return null;
        }
    }
}

/*
 * Looks up a global web resource by class key and resource key, returning its text, or "N/A"
 * whenever the lookup fails.
 */
namespace SourceCode.Web.Utilities
{
    public class ResourceHelper
    {
        public static string GetResource(string classKey, string resourceKey)
        {
            string resource_string = string.Empty;
            try
            {
                resource_string = System.Web.HttpContext.GetGlobalResourceObject(classKey, resourceKey).ToString();
            }
            catch
            {
                // Any exception from the lookup or its ToString call is swallowed, so callers
                // never see an error.
                resource_string = "N/A";
            }
            return resource_string;
        }
    }
}

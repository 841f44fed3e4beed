/*
 * Asks the server whether Silverlight design tools are enabled. It runs GetDesignToolsSettings on
 * a SmartObject fixed by Guid and reads the SilverlightEnabled property. Optional delegates let a
 * caller supply a cached SmartObject, store a freshly fetched one and be told when the call is
 * done.
 */
using System;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Helper class to check for SilverLight installation.
    /// </summary>
    public static class SLDHelper
    {
        public static readonly Guid SPIntegrationHelperMethodsGuid =
            new Guid("f343a8d0-c7c6-4ad1-b72d-07ed5b568c46");

        /// <summary>
        /// Check if SLD is installed.
        /// </summary>
        /// <returns>True if SLD is installed else false.</returns>
        public static bool IsInstalled()
        {
            return IsInstalled(null, null, null);
        }

        /// <summary>
        /// Check if SLD is installed.
        /// </summary>
        /// <returns>True if SLD is installed else false.</returns>
        public static bool IsInstalled(Func<SourceCode.SmartObjects.Client.SmartObject> cachingLoopkupFunc, Action<SourceCode.SmartObjects.Client.SmartObject> cachingAddToCache, Action<SourceCode.SmartObjects.Client.SmartObject> cachingComplete)
        {
            var sldInstalled = true;

            SmartObjectClientServer client = ConnectionClass.GetSmartObjectClient();
            SourceCode.SmartObjects.Client.SmartObject so = null;
            try
            {
                try
                {
                    // A cached object is used when the lookup delegate returns one; otherwise the
                    // object is fetched and handed to the add delegate. Any failure here,
                    // including a missing object, is rethrown wrapped in a not-found message.
                    so = cachingLoopkupFunc?.Invoke() ?? null;
                    if (so == null)
                    {
                        so = client.GetSmartObject(SPIntegrationHelperMethodsGuid);
                        if (so == null)
                        {
                            throw new NullReferenceException("smartObject");
                        }
                        cachingAddToCache?.Invoke(so);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(String.Format(SourceCode.Forms.Utilities.Properties.Resources.errorSmartObjectNotFound, "SharePoint Integration Helper Methods"), ex);
                }

                so.MethodToExecute = "GetDesignToolsSettings";
                // A value that does not parse as a boolean counts as installed, so only an
                // explicit false returns false.
                return bool.TryParse(client.ExecuteScalar(so).Properties["SilverlightEnabled"].Value, out sldInstalled) ? sldInstalled : true;
            }
            finally
            {
                // The completion delegate runs only when an object was obtained, and the client is
                // cleaned up on every path.
                if (so != null)
                {
                    cachingComplete?.Invoke(so);
                }
                ConnectionClass.Cleanup(client);
                client = null;
            }
        }
    }
}

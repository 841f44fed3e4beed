/*
 * Looks up SmartObject definitions, checking the shared cache first and, on a miss, asking the
 * SmartObject client obtained from ConnectionClass. The name and Guid overloads follow the same
 * pattern. Each returns null when neither the cache nor the server yields an object.
 */
using System;

using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Caching;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Utilities.Design
{
    /// <summary>
    /// Implements all the members of ISmartObjectProvider interface.
    /// </summary>
    public class SmartObjectProvider : ISmartObjectProvider, IDisposable
    {
        /// <summary>
        /// Returns a SmartObject based on it's name.
        /// </summary>
        /// <param name="name">The name of the SmartObject.</param>
        /// <returns>A SmartObject instance or null.</returns>
        public SmartObject GetSmartObject(string name)
        {
            SmartObject smartObject = Cache.GetSmartObject(name);
            if (smartObject == null)
            {
                // Only one key is requested, so only the first element matters; a null or empty
                // result leaves smartObject null and nothing is stored.
                var list = ConnectionClass.GetSmartObjectClient().GetSmartObjects(new string[] { name });
                if (list != null && list.Length != 0)
                {
                    smartObject = list[0];
                    // Only found objects are cached; misses are not remembered, so a name that
                    // does not exist goes to the server on every call.
                    Cache.SetSmartObject(smartObject);
                }
            }
            return smartObject;
        }

        /// <summary>
        /// Returns a SmartObject based on it's identifier (Id).
        /// </summary>
        /// <param name="guid">The identifier (Id) of the SmartObject.</param>
        /// <returns>A SmartObject instance or null.</returns>
        public SmartObject GetSmartObject(Guid guid)
        {
            SmartObject smartObject = Cache.GetSmartObject(guid);
            if (smartObject == null)
            {
                // Same cache-then-server lookup as the name overload, keyed by Guid instead.
                var list = ConnectionClass.GetSmartObjectClient().GetSmartObjects(new Guid[] { guid });
                if (list != null && list.Length != 0)
                {
                    smartObject = list[0];
                    Cache.SetSmartObject(smartObject);
                }
            }
            return smartObject;
        }

        /// <summary>
        /// Performs no cleanup.
        /// </summary>
        public void Dispose()
        {
            //do nothing
        }
    }
}

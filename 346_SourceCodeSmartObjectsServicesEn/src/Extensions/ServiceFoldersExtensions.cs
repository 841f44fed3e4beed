using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    /// <summary>
    /// Provides the class ServiceFoldersExtensions with some useful extension methods.
    /// </summary>
    public static class ServiceFoldersExtensions
    {
        /// <summary>
        /// Gets the <see cref="ServiceFolder"/> the specified <see cref="ServiceObject"/> belongs to.
        /// </summary>
        /// <param name="serviceFolders">The service folders.</param>
        /// <param name="serviceObject">The service object.</param>
        /// <returns>An instance of <see cref="ServiceFolder"/>.</returns>
        public static ServiceFolder GetServiceFolder(this ServiceFolders serviceFolders, ServiceObject serviceObject)
        {
            foreach (var serviceFolder in serviceFolders)
            {
                // The folder's own entries are checked before its subfolders, so the nearest
                // containing folder, in depth-first order, wins.
                if (serviceFolder.Contains(serviceObject))
                    return serviceFolder;

                if (serviceFolder.ServiceFolders.Count > 0)
                {
                    var childFolder = GetServiceFolder(serviceFolder.ServiceFolders, serviceObject);
                    if (childFolder != null)
                        return childFolder;
                }
            }
            return null;
        }

        /// <summary>
        /// Sorts the given service folders and their contents.
        /// </summary>
        /// <param name="serviceFolders">The service folders.</param>
        public static void Sort(this ServiceFolders serviceFolders)
        {
            // The folders are copied out before Clear, because clearing the collection during
            // enumeration would be unsafe.
            var serviceObjects = serviceFolders.OrderBy(i => i.MetaData.DisplayName).ToArray();
            serviceFolders.Clear();
            foreach (var serviceFolder in serviceObjects)
            {
                serviceFolders.Create(serviceFolder);
                // The item names are copied out, cleared and added back in ordinal string order,
                // since the folder has no sort of its own.
                var tmp = new System.Collections.Generic.List<string>();
                for (int i = 0; i < serviceFolder.Count; i++)
                    tmp.Add(serviceFolder[i]);
                serviceFolder.Clear();
                foreach (var item in tmp.OrderBy(i => i))
                    serviceFolder.Add(item);
                // The recursion sorts every nested level in the same way.
                Sort(serviceFolder.ServiceFolders);
            }
        }
    }
}

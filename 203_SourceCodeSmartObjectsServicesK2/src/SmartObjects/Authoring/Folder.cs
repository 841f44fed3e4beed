/*
 * Flattens a service instance's folder tree into Folder records that carry each folder's own name,
 * display name and full path, alongside the same values for its parent. GetEnumerator collects
 * every nested folder through GetAllFolders and converts them lazily, one per iteration.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring
{
    public class Folder
    {
        public string DisplayName { get; set; }

        public string FullPath { get; set; }

        public string Name { get; set; }

        public string ParentDisplayName { get; set; }

        public string ParentFullPath { get; set; }

        public string ParentName { get; set; }

        internal static Folder Convert(SourceCode.SmartObjects.Authoring.Folder value)
        {
            var result = new Folder()
            {
                Name = value.Name,
                FullPath = value.GetFullPath(),
                DisplayName = value.DisplayName,
                ParentFullPath = value.ParentFolder.GetFullPath()
            };

            // ParentName and ParentDisplayName stay null for a folder without a ParentFolder,
            // while ParentFullPath is always taken from the extension call above.
            if (value.ParentFolder != null)
            {
                result.ParentName = value.ParentFolder.Name;
                result.ParentDisplayName = value.ParentFolder.DisplayName;
            }
            return result;
        }

        internal static IEnumerable<Folder> GetEnumerator(SourceCode.SmartObjects.Authoring.ServiceInstance serviceInstance)
        {
            var folders = serviceInstance.Folders.ToArray().GetAllFolders();

            foreach (var folder in folders)
            {
                yield return Convert(folder);
            }
        }
    }
}

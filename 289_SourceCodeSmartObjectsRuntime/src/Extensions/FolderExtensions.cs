/*
 * Finds which folder in a nested folder tree lists a given service object name and returns that
 * folder's display path. The current level is searched first, and only when no folder there lists
 * the name does it recurse depth-first into each folder's subfolders. The path built so far is
 * passed down on each call, so a hit returns the display names joined by backslashes.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;

namespace SourceCode.SmartObjects.Runtime.Extensions
{
    using Folder = SourceCode.SmartObjects.ServiceBrokerStore.Model.Folder;

    internal static class FolderExtensions
    {
        /// <summary>
        /// Fetches folder display name for a service object
        /// </summary>
        /// <param name="folderCollection">folder collection</param>
        /// <param name="serviceObjectName">service object name</param>
        /// <returns>folder display name</returns>
        public static string GetFolderFullDisplayName(this IEnumerable<Folder> folderCollection, string serviceObjectName, string parentFolder = null)
        {
            // A null or empty collection ends the recursion and reports "not found" as null.
            if (folderCollection == null || !folderCollection.Any())
                return null;

            var folder = (from folders in folderCollection
                          from obj in folders.Objects.Select(o => new { f = folders, s = o })
                          where obj.s == serviceObjectName
                          select obj.f).FirstOrDefault();

            // The separator is added only when a prefix exists, so a top-level match returns just
            // "B", while a match found under folder A returns "A\B".
            if (!string.IsNullOrEmpty(parentFolder)) { parentFolder += @"\"; }

            if (folder != null)
            {
                return parentFolder + folder.DisplayName;
            }

            // The first subtree that yields a non-null path wins, so sibling folders after it are
            // never searched.
            foreach (var fld in folderCollection)
            {
                string thisfolder = parentFolder + fld.DisplayName, resultfolder = GetFolderFullDisplayName(fld.Folders, serviceObjectName, thisfolder);
                if (resultfolder != null) { return resultfolder; }
            }

            return null;
        }
    }
}

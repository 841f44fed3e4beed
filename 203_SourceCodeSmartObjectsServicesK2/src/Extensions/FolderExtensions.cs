/*
 * Flattens SmartObject authoring folder trees and builds a backslash path for a folder.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class FolderExtensions
    {
        /// <summary>
        /// Lazy, depth-first and pre-order: each folder comes before its subfolders, giving A, then
        /// B inside A, then C. A null sequence yields nothing.
        /// </summary>
        public static IEnumerable<Folder> GetAllFolders(this IEnumerable<Folder> values)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return value;

                foreach (var folder in value.Folders.ToArray().GetAllFolders())
                {
                    yield return folder;
                }
            }
        }

        /// <summary>
        /// Recurses up to the top folder. A null folder gives a lone backslash, and folder B inside
        /// top folder A gives \A\B through Path.Combine.
        /// </summary>
        public static string GetFullPath(this Folder value)
        {
            string path = @"\";
            if (value == null) return path;
            if (value.ParentFolder != null)
            {
                path = value.ParentFolder.GetFullPath();
            }

            return System.IO.Path.Combine(path, value.Name);
        }
    }
}

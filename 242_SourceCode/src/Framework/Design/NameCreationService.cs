using System;
using System.Collections;
using System.IO;
using System.Text;

namespace SourceCode.Framework.Design
{
    /// <summary>
    /// Makes names for new items: valid as names, and unique among their siblings.
    /// </summary>
    public class NameCreationService
    {
        public NameCreationService()
        {
        }

        /// <summary>
        /// Drops the characters that a name cannot hold, as the name checks of
        /// <see cref="NamedObject"/> reject them, and trims the result.
        /// </summary>
        public static string GenerateValidNameFromText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder name = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (Array.IndexOf(invalid, c) == -1)
                    name.Append(c);
            }
            return name.ToString().Trim();
        }

        /// <summary>
        /// Returns the valid form of <paramref name="baseName"/>, numbered from 1 until no item of
        /// <paramref name="list"/> has that name (ignoring case): "Folder", then "Folder1", "Folder2".
        /// </summary>
        public static string GenerateUniqueName(IEnumerable list, string baseName)
        {
            if (string.IsNullOrEmpty(baseName))
                return baseName;

            string validName = GenerateValidNameFromText(baseName);
            string name = validName;
            for (int index = 1; !IsNameUnique(list, name); index++)
                name = validName + index.ToString();

            return name;
        }

        private static bool IsNameUnique(IEnumerable list, string name)
        {
            if (list == null)
                return true;

            foreach (object item in list)
            {
                if (string.Compare(GetName(item), name, StringComparison.OrdinalIgnoreCase) == 0)
                    return false;
            }
            return true;
        }

        private static string GetName(object item)
        {
            if (item is INamedObject)
                return ((INamedObject)item).Name;
            if (item is IProjectFile)
                return ((IProjectFile)item).Name;
            if (item is IProjectFolder)
                return ((IProjectFolder)item).Name;
            if (item is IProjectFileContent)
                return ((IProjectFileContent)item).Name;
            return null;
        }
    }
}

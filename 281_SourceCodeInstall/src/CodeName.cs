/*
 * Builds random identifiers: codenames made from words in an embedded text resource, and short
 * strings of digits and uppercase letters. The word list is read once and then cached in a static
 * field. Each pick uses a newly created Random. The parameterless overloads are exposed as
 * variables and use fixed lengths of two words and five characters.
 */
using System; using System.IO;
using SourceCode.Install.Logging;

namespace SourceCode.Install
{
    public static class Codename
    {
        private static string[] _names;
        private static Random Rand
        {
            get
            {
                // Each access makes a new instance seeded from the hash of a new GUID.
                return new Random(Guid.NewGuid().GetHashCode());
            }
        }
        private static string[] Names
        {
            get
            {
                // The resource is read again if it has not been read yet or if it gave no lines.
                if (_names == null || _names.Length == 0)
                {
                    using (var r = new StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SourceCode.Install.NameSource.txt")))
                    {
                        // Lines are split only on CRLF, and empty lines are dropped.
                        _names = r.ReadToEnd()
                            .Split(new []{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);

                    }
                }

                return _names;
            }
        }

        private static string GetRandomName()
        {
            // The upper bound of Next is exclusive, so the index stays inside the list.
            return Names[Rand.Next(0, Names.Length)];
        }

        [CommonAttribute.AvailableAsVariable("Codename")]
        public static string GetCodename()
        {
            return GetCodename(2);
        }

        public static string GetCodename(int length)
        {
            var result = string.Empty;
            for (var n = 0; n < length; n++)
                result += $"{GetRandomName()}-";
            // This removes the trailing separator, so two picks give "word1-word2-" and then
            // "word1-word2". A length of zero or less gives an empty string.
            result = result.Trim('-');
            return result;
        }

        [CommonAttribute.AvailableAsVariable("UniqueName")]
        public static string GetUniqueName()
        {
            return GetUniqueName(5);
        }

        public static string GetUniqueName(int lenght)
        {
            var chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
            var result = string.Empty;
            for (var n = 0; n < lenght; n++)
                result += chars[Rand.Next(0, chars.Length)];
            return result;
        }
    }
}

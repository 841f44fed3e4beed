/*
 * Turns a delimited recipient list into notification tags. Each entry is cut down to letters,
 * digits and hyphens, then prefixed with the environment id given at construction.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SourceCode.PushNotification
{
    public class DestinationExtractor
    {
		private readonly string _envId;
        public DestinationExtractor(string envId)
        {
            _envId = envId;
        }       

        private string RemoveSpecialCharactersFromString(string stringWithSpecialCharacters)
        {
            if (!string.IsNullOrWhiteSpace(stringWithSpecialCharacters))
            {
                var regModifiedString = new Regex("[^a-zA-Z0-9 -]");
                stringWithSpecialCharacters = regModifiedString.Replace(stringWithSpecialCharacters, string.Empty);
                stringWithSpecialCharacters = stringWithSpecialCharacters.Replace(" ", string.Empty);
                return stringWithSpecialCharacters;
            }
            else
            {
                return string.Empty;
            }
        }

        public List<string> BuildDestinationFromEmails(string to)
        {
            to = to.Replace(';', ',');
            var addresses = new List<string>();
            foreach (var address in to.Split(','))
            {
                var modifiedString = RemoveSpecialCharactersFromString(address);
                if (!string.IsNullOrWhiteSpace(modifiedString))
                {
                    addresses.Add(_envId + modifiedString);
                }
            }

            return addresses;
        }
    }
}

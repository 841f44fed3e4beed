/*
 * Reads and writes the result-size limit held in the FindUsersDefaultFilter key of a service
 * instance configuration, whose value is a semicolon-separated list of name=value pairs. Create
 * reads the size entry from an XDocument into LimitSize and Size. SaveTo does the reverse:
 * ParseFilterData splits the key's text into a dictionary, SetSize changes it, and the pairs are
 * joined back into the key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class FindUserSettings
    {
        private const string NodeXPath = @"serviceinstance/serviceconfig/settings/key[@name=""FindUsersDefaultFilter""]";
        private const string SizeLabel = "size";
        private const int DefaultSize = 100;

        public bool LimitSize
        {
            get;
            set;
        }

        public int Size
        {
            get;
            set;
        }

        public FindUserSettings()
        {
        }

        public static FindUserSettings Create(XDocument xml)
        {
            FindUserSettings settings = new FindUserSettings();
            // The first entry starting with "size", ignoring case, wins. When no entry matches,
            // FirstOrDefault returns null and size stays null.
            string size = xml.XPathSelectElement(NodeXPath).Value.Split(';').DefaultIfEmpty(string.Empty)
                .FirstOrDefault(x => x != null && x.StartsWith(SizeLabel, StringComparison.OrdinalIgnoreCase))?.Split('=')
                .DefaultIfEmpty(string.Empty).LastOrDefault();

            // A missing, unparsable or zero size means no limit. For example "size=250" gives
            // LimitSize true and Size 250, while "size=0" gives false and 0.
            settings.LimitSize = int.TryParse(size, out var value) && value != 0;
            settings.Size = settings.LimitSize ? value : 0;

            return settings;
        }

        public bool SaveTo(XDocument xml)
        {
            var settings = xml.XPathSelectElement(NodeXPath);
            var data = ParseFilterData(settings.Value);

            // With limiting off, 0 is written as the size. When the stored size already equals the
            // value to write, false is returned and the document is left untouched.
            if (!SetSize(data, LimitSize ? Size : 0))
            {
                return false;
            }

            // An entry that had no '=' is written back as "name=".
            settings.Value = string.Join(";", data.Select(pair => pair.Key + "=" + pair.Value));

            return true;
        }

        private static bool SetSize(IDictionary<string, string> filterData, int newSize)
        {
            // The dictionary uses the default comparer, so only a lower-case "size" key matches
            // here, while Create matches the prefix "size" in any case.
            bool hasValue = filterData.TryGetValue(SizeLabel, out string value);

            if (hasValue)
            {
                if (!int.TryParse(value, out int size) || size != newSize)
                {
                    filterData[SizeLabel] = newSize.ToString(CultureInfo.InvariantCulture);
                    return true;
                }
            }
            else
            {
                filterData.Add(SizeLabel, newSize.ToString(CultureInfo.InvariantCulture));
                return true;
            }

            return false;
        }

        private static IDictionary<string, string> ParseFilterData(string data)
        {
            var filterData = new Dictionary<string, string>();

            if (string.IsNullOrWhiteSpace(data))
            {
                return filterData;
            }

            foreach (string filter in data.Split(';').Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                var parts = filter.Split('=');
                // Only the text before the first '=' and the text between the first and second '='
                // are kept. A repeated name throws ArgumentException from Add.
                filterData.Add(parts[0], parts.Length > 1 ? parts[1] : string.Empty);
            }

            return filterData;
        }
    }
}

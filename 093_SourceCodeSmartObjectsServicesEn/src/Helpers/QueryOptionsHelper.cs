/*
 * Parses OData query strings into option/value dictionaries and merges several of them into one.
 * ParseQueryOptions splits a string into options with a regex. MergeQueryOptions takes the first
 * non-empty result as its base and folds later ones in: it joins $filter with "and" and $orderby
 * with a comma, and rejects a repeated $top or $skip.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers
{
    using Properties;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    internal static class QueryOptionsHelper
    {
        #region Public Methods

		/// <summary>
		/// Accepts any number of query options strings and merges them into a name/value pair
		/// </summary>
		/// <param name="queryOptionValues">ex: (value : ?$filter=something&$select=something, value2 : $filter=woot&$orderby=asc)</param>
        internal static Dictionary<string, string> MergeQueryOptions(params string[] queryOptionValues)
        {
            // Keys keep the case they had in the input because the dictionary uses the default
            // case-sensitive comparer, so $Filter and $filter are different keys.
            var nameValueCollection = new Dictionary<string, string>();

            foreach (var queryOptionValue in queryOptionValues)
            {
                //add, because nameValueCollection is empty
                if (!nameValueCollection.Any())
                {
                    // This replaces the base rather than merging into it, so a leading string that
                    // parses empty just passes the role of base to the next string.
                    nameValueCollection = ParseQueryOptions(queryOptionValue);
                }

                //merge based on query option type
                else
                {
                    var nameValueCollectionKVP = ParseQueryOptions(queryOptionValue);

                    foreach (var nameValue in nameValueCollectionKVP)
                    {
                        //option already exists, needs and/or append
                        if (nameValueCollection.ContainsKey(nameValue.Key))
                        {
                            var currentValue = nameValueCollection[nameValue.Key];

                            // Keys not listed below, such as $select, fall through unchanged, so
                            // the earlier value is kept.
                            switch (nameValue.Key)
                            {
                                //and
                                case "$filter":
                                    // Example: "$filter=a" followed by "$filter=b" gives "a and
                                    // b".
                                    currentValue = currentValue + " and " + nameValue.Value;
                                    break;

                                //,
                                case "$orderby":
                                    currentValue = currentValue + ", " + nameValue.Value;
                                    break;

                                //throw exception
                                case "$top":
                                    // A $top present in both the base and a later string throws,
                                    // and $skip below behaves the same way.
                                    throw new Exception(Resources.TopQueryOption_And_Paging_Cant_Be_Combined);

                                //throw exception
                                case "$skip":
                                    throw new Exception(Resources.SkipQueryOption_And_Paging_Cant_Be_Combined);
                            }

                            nameValueCollection[nameValue.Key] = currentValue;
                        }

                        //option doesn't exist, adds 
                        else
                        {
                            nameValueCollection.Add(nameValue.Key, nameValue.Value);
                        }
                    }
                }
            }

            return nameValueCollection;
        }
        #endregion

        #region Helper Methods
		/// <summary>
		/// Parses a query option string into a name/value pair
		/// </summary>
		/// <param name="queryOptions">($filter=xyz&$top=2)</param>
        internal static Dictionary<string, string> ParseQueryOptions(string queryOptions)
        {
            // Null or empty input gives an empty dictionary, which MergeQueryOptions treats as "no
            // base yet".
            if (string.IsNullOrEmpty(queryOptions))
            {
                return new Dictionary<string, string>();
            }

            var regexOptions = RegexOptions.IgnoreCase | RegexOptions.Singleline |
                RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant;

            var nameValueCollectionKvp = new Dictionary<string, string>();

            // Each match takes a name that starts at "$" and runs to the first "=", then a value
            // that runs to the next "&" or the end, both matched lazily. So "?$filter=a eq
            // 1&$top=2" gives $filter "a eq 1" and $top "2", and the leading "?" is outside every
            // match. Values cannot contain "&".
            var regex = Regex.Matches(queryOptions, @"(?<queryoptionname>\$.*?)=(?<queryoptionvalue>.*?)(\&|$)", regexOptions);

            foreach (Match match in regex)
            {
                var key = match.Groups["queryoptionname"].Value;
                var value = match.Groups["queryoptionvalue"].Value;

                // A name repeated within one string makes Add throw ArgumentException.
                nameValueCollectionKvp.Add(key, value);
            }

            return nameValueCollectionKvp;
        }
        #endregion
    }
}

using SourceCode.Models.Scim.Enums;
using SourceCode.Models.Scim.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SourceCode.Models.Scim.Querying
{
    /// <summary>
    /// Query Option based on a given filter parsed from querystring or provided in specifications
    /// </summary>
    public class ScimQueryOption
    {
        /// <summary>
        /// White space char
        /// </summary>
        private const char _whiteSpace = ' ';

        /// <summary>
        /// String of '['
        /// </summary>
        private const string _squareBracketOpen = "[";

        /// <summary>
        /// String of '('
        /// </summary>
        private const string _roundBracketOpen = "(";

        /// <summary>
        /// String of ')'
        /// </summary>
        private const string _roundBracketClose = ")";

        /// <summary>
        /// Filter attribute
        /// </summary>
        public ScimQueryAttribute Attribute { get; set; }

        /// <summary>
        /// Operator to compare attribute to value
        /// </summary>
        public ComparisonOperator Operator { get; set; }

        /// <summary>
        /// Value of filter to compare attribute to
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Additional filter that is joined with an AND
        /// </summary>
        public ScimQueryOption AdditionalOption { get; set; }

        /// <summary>
        /// Print convert to string
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            // Attribute and Operator print as enum names. A null Value leaves a trailing space.
            return $"{Attribute} {Operator} {Value}";
        }

        /// <summary>
        /// Convert multiple query options to a single string for querying objects
        /// </summary>
        /// <param name="options">Multiple query options</param>
        /// <returns>Query option as string, i.e. userName eq Jo and name.firstName eq Joe</returns>
        public static string OptionsToString(List<ScimQueryOption> options)
        {
            if (options != null && options.Any())
            {
                var optionsString = new StringBuilder();

                // Each top-level option is joined with " or ", and its AdditionalOption chain is
                // followed recursively with " and ". No brackets are added, so [A with B, C]
                // becomes "A and B or C". The chain must end in null or this never returns.
                void AppendOption(ScimQueryOption option, string operatorValue)
                {
                    optionsString.Append(operatorValue);
                    optionsString.Append(option.ToString());

                    if (option.AdditionalOption != null)
                    {
                        AppendOption(option.AdditionalOption, " and ");
                    }
                };

                // First option to start off string
                AppendOption(options[0], string.Empty);

                // Add all other options to string
                for (var i = 1; i < options.Count; i++)
                {
                    // Options after the first, each with its own "and" chain.
                    AppendOption(options[i], " or ");
                }

                return optionsString.ToString();
            }

            // A null or empty list gives an empty string, not null.
            return string.Empty;
        }

        /// <summary>
        /// Maps a URN-qualified path to a query attribute. Only the user resource's manager value
        /// and displayName are mapped. Everything else returns false.
        /// </summary>
        public static bool TrySubstitueUrnScimQueryAttribute(string filterAttributePath, out string parsedUrnFilter)
        {
            parsedUrnFilter = string.Empty;

            // Do not proceed if not a urn filter attribute
            if (string.IsNullOrWhiteSpace(filterAttributePath) || !filterAttributePath.StartsWith("urn:"))
            {
                return false;
            }

            MatchCollection ScimResourceUrnMatch = PatternExpressions.ScimResourceUrnPatternExpression.Value.Matches(filterAttributePath.Trim());
            if (ScimResourceUrnMatch.Count == 0)
            {
                return false;
            }

            // Only the first match is used; any further matches are ignored.
            var resourceUrnMatch = ScimResourceUrnMatch[0];

            string resourceName = resourceUrnMatch.Groups["resourceTypeName"].Value;
            string attrPath = resourceUrnMatch.Groups["attrPath"].Value;
            string subAttr = resourceUrnMatch.Groups["subAttr"].Value;

            if (resourceName.ToLower() == "user" && attrPath.ToLower() == "manager")
            {
                switch (subAttr.ToLower())
                {
                    case "value":
                        parsedUrnFilter = ScimQueryAttribute.ManagerValue.ToString();
                        break;
                    case "displayname":
                        parsedUrnFilter = ScimQueryAttribute.ManagerDisplayName.ToString();
                        break;
                }
            }

            // Do not proceed if parsed filter attribute resulted in an empty string
            if (string.IsNullOrEmpty(parsedUrnFilter)) return false;

            return true;
        }

        /// <summary>
        /// Rewrites bracketed array filters into flat filter text. Returns false, with an empty
        /// result, as soon as one inner set holds an unsupported attribute. Output built before
        /// that point is dropped.
        /// </summary>
        public static bool TryParseArrayFilter(string filterAttributePath, out string parsedArrayFilter)
        {
            parsedArrayFilter = string.Empty;

            // Do not proceed if not a array filter attribute
            if (string.IsNullOrWhiteSpace(filterAttributePath) || !filterAttributePath.Contains(_squareBracketOpen))
            {
                return false;
            }

            var _parsedSet = new StringBuilder();

            MatchCollection arrayFilterMatches = PatternExpressions.ArrayFilterMatchExpression.Value.Matches(filterAttributePath.Trim());

            // Surrounding brackets and other text go in before the rewritten inner set, which
            // keeps their order from the input.
            foreach (Match arrayFilterMatch in arrayFilterMatches)
            {
                // Append roundBrackets group value
                AppendGroupMatch(arrayFilterMatch, "roundBrackets", _parsedSet);
                // Append other group value
                AppendGroupMatch(arrayFilterMatch, "other", _parsedSet);

                string arrayAttribute = arrayFilterMatch.Groups["arrayAttrPath"].Value;
                string arrayFilterSet = arrayFilterMatch.Groups["innerFilterSet"].Value;

                // Do not proceed if we encounter empty attribute values
                if (string.IsNullOrWhiteSpace(arrayAttribute) || string.IsNullOrWhiteSpace(arrayFilterSet))
                {
                    // Bracket and other text already appended for this match stays in the output,
                    // even when the match is skipped.
                    continue;
                }

                if (!TrySubstitueArrayFilterScimQueryAttribute(arrayFilterSet, arrayAttribute, out string vInnerParsedSet))
                {
                    return false;
                }

                _parsedSet.Append($"{vInnerParsedSet}{_whiteSpace}");
            }

            // Every appended piece ends in a space, so this cleanup is needed. For example, "(
            // memberValue eq x  ) " becomes "(memberValue eq x) ". A single trailing space is
            // kept. If nothing matched, the result is empty and true is still returned.
            string parsedSet = _parsedSet.ToString();

            // Replace all multiple whitespace to single whitespace
            parsedSet = Regex.Replace(parsedSet, @"\s+", $"{_whiteSpace}");

            // Replace space after '('
            parsedSet = Regex.Replace(parsedSet, @"\(" + @"[\s]+", $"{_roundBracketOpen}");

            // Replace space before ')'
            parsedArrayFilter = Regex.Replace(parsedSet, @"[\s]+" + @"\)", $"{_roundBracketClose}");

            return true;
        }

        /// <summary>
        /// Only the "members" array with "value" or "display" inside it is supported. Any other
        /// left-hand attribute fails the whole set.
        /// </summary>
        private static bool TrySubstitueArrayFilterScimQueryAttribute(string arrayFilterSet, string arrayAttribute, out string innerFilterSet)
        {
            innerFilterSet = string.Empty;

            if (string.IsNullOrWhiteSpace(arrayAttribute) || string.IsNullOrWhiteSpace(arrayFilterSet))
            {
                return false;
            }

            StringBuilder parsedInnerFilterSet = new StringBuilder();


            MatchCollection innerFilterMatches = PatternExpressions.FilterSegmentMatchExpression.Value.Matches(arrayFilterSet.Trim());

            // The append order in each match is bracket, other text, logical operator, then the
            // comparison. This keeps "and"/"or" ahead of the attribute it joins.
            foreach (Match innerFilterMatch in innerFilterMatches)
            {
                // Append roundBrackets group value
                AppendGroupMatch(innerFilterMatch, "roundBrackets", parsedInnerFilterSet);
                // Append other group value
                AppendGroupMatch(innerFilterMatch, "other", parsedInnerFilterSet);
                // Append the logical operators
                AppendGroupMatch(innerFilterMatch, "logicalOperator", parsedInnerFilterSet);

                var leftHandAttribute = innerFilterMatch.Groups["leftHand"].Value;
                if (!string.IsNullOrWhiteSpace(leftHandAttribute))
                {
                    // Leave only relevant left hand attribute that we're expecting
                    var filterAttribute = GetArrayFilterScimQueryAttribute(arrayAttribute, leftHandAttribute);
                    if (string.IsNullOrWhiteSpace(filterAttribute)) return false;

                    leftHandAttribute = $"{filterAttribute}{_whiteSpace}";

                    // Append left hand attribute
                    parsedInnerFilterSet.Append(leftHandAttribute);
                    // Append operator
                    AppendGroupMatch(innerFilterMatch, "operator", parsedInnerFilterSet);
                    // Append right hand value
                    AppendGroupMatch(innerFilterMatch, "rightHand", parsedInnerFilterSet);
                }

                // A present-style segment has no right-hand value. Only the attribute and the
                // present operator are written.
                var presentLeftHandAttribute = innerFilterMatch.Groups["presentLeftHand"].Value;
                if (!string.IsNullOrWhiteSpace(presentLeftHandAttribute))
                {
                    var filterAttribute = GetArrayFilterScimQueryAttribute(arrayAttribute, presentLeftHandAttribute);
                    if (string.IsNullOrWhiteSpace(filterAttribute)) return false;

                    presentLeftHandAttribute = $"{filterAttribute}{_whiteSpace}";

                    // Append left hand attribute
                    parsedInnerFilterSet.Append(presentLeftHandAttribute);
                    // Append present operator
                    AppendGroupMatch(innerFilterMatch, "presentOperator", parsedInnerFilterSet);
                }
            }

            // Return storred values
            innerFilterSet = parsedInnerFilterSet.ToString();
            return true;
        }

        /// <summary>
        /// Helper method to include group match value in string builder.
        /// <para>String builder in-place update.</para>
        /// </summary>
        /// <param name="match">Regex match</param>
        /// <param name="groupName">Regex group name</param>
        /// <param name="stringBuilder">String builder object</param>
        private static void AppendGroupMatch(Match match, string groupName, StringBuilder stringBuilder)
        {
            // A group the pattern does not define gives an empty Value instead of throwing, so it
            // is skipped like an empty match.
            string groupValue = match.Groups[groupName].Value;

            // Do not proceed if empty value or white-space
            if (string.IsNullOrWhiteSpace(groupValue))
            {
                return;
            }

            // Append value with white space
            stringBuilder.Append($"{groupValue}{_whiteSpace}");
        }

        /// <summary>
        /// Helper method to substitute lefthand filter attribute
        /// </summary>
        /// <param name="arrayAttribute">Array attribute, i.e. value member</param>
        /// <param name="leftAttribute">Attribute within array attribute, i.e. value</param>
        /// <returns></returns>
        private static string GetArrayFilterScimQueryAttribute(string arrayAttribute, string leftAttribute)
        {
            if (arrayAttribute.ToLower() == "members")
            {
                switch (leftAttribute.ToLower())
                {
                    case "value":
                        return ScimQueryAttribute.MemberValue.ToString();
                    case "display":
                        return ScimQueryAttribute.MemberDisplay.ToString();
                }
            }

            // An empty result means unsupported, and callers treat it as failure.
            return string.Empty;
        }
    }
}

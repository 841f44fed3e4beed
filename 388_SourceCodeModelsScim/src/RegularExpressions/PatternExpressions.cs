using System.Text.RegularExpressions;
using System.Linq;
using System;
using SourceCode.Models.Scim.Querying;

namespace SourceCode.Models.Scim.RegularExpressions
{
    /// <summary>
    /// Pattern expressions which were constructed using patterns supported by SCIM 2.0 specifications for their various feastures
    /// </summary>
    public static class PatternExpressions
    {        
        /// <summary>
        /// Contains the filter pattern expression.
        /// </summary>
        public static readonly Lazy<Regex> FilterPatternExpression = new Lazy<Regex>(() =>
                new Regex(Patterns.FilterPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant));

        /// <summary>
        /// Contains the SCIM path pattern with filter descriminator expression.
        /// </summary>
        public static readonly Lazy<Regex> ScimPathPatternWithFilterExpression = new Lazy<Regex>(() =>
                new Regex(Patterns.PathSegmentPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant));
        
        /// <summary>
        /// Contains the SCIM path pattern without filter descriminator expression.
        /// Includes resources such as: members, emails, $ref
        /// </summary>
        public static readonly Lazy<Regex> ScimPathPatternNoFilterExpression = new Lazy<Regex>(() =>
                new Regex(Patterns.PathSegmentNoFilterPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant));

        /// <summary>
        /// Contains the SCIM resource urn pattern expression.
        /// </summary>
        public static readonly Lazy<Regex> ScimResourceUrnPatternExpression = new Lazy<Regex>(() =>
                new Regex(Patterns.PathEnterpriseUrnResourcePattern, RegexOptions.Compiled | RegexOptions.CultureInvariant));
        /// <value>The array filter match expression.</value>
        public static readonly Lazy<Regex> ArrayFilterMatchExpression = new Lazy<Regex>(() =>
            new Regex(Patterns.ArrayFilterMatchPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant));

        /// <value>The filter segment match expression.</value>
        public static readonly Lazy<Regex> FilterSegmentMatchExpression = new Lazy<Regex>(() =>
            new Regex(Patterns.FilterSegmentMatchPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant));
    }
    
    /// <summary>
    /// Contains regex matching pattern strings. <see cref="PatternExpressions"/> uses these patterns for regular expression.
    /// </summary>
    public static class Patterns
    {   
        /// <summary>
        /// Used to match filters that do not contain "pr" as operator.
        /// </summary>
        private const string filterNoPresentOperationPattern =
        @"((?:\s*)(?<property>\$ref|\w+)(?:\s*)(?<operator>(?i)gt|eq|ne|co|sw|ew)(?:\s*)(?<value>\"".*?\""|.*?)(?:\s))";
        /// <summary>
        /// Used to match filters that contain "pr" as operator only.
        /// </summary>
        private const string filterPresentOnlyOperationPattern =
        @"((?:\s*)(?<prProperty>\$ref|\w+)(?:\s*)(?<prOperator>pr(?:\s*))(?:\s))";

        /// <summary>
        /// Attribute Filter and Sub-Attribute pattern string e.g. addresses[streetAddress "855 Eu Av"].streetAddress 
        /// </summary>
        private const string attributeFilterAndSubPattern =
        @"^(?<attrPath>\w+)\[(?<filterGroup>.*)\]\.(?<subAttr>\$ref|\w+)";

        /// <summary>
        /// Non-Attribute Filter and Sub-Attribute  pattern string e.g. emails[address co "@example.com"].value
        /// </summary>        
        private const string attributeFilterNoSubPattern =
        @"^(?<attrPathNoSub>\w+)\[(?<filterGroupNoSub>.*)\]";

        /// <summary>
        /// Path segment pattern without filter but with sub-attribute  e.g. emails.value 
        /// </summary>         
        private const string pathSegmentNoFilterNonUrnSubPattern =
        @"^(?<attrPath>[\w]+)\.(?<subAttr>\$ref|[\w]+)";
        /// <summary>
        /// Path segment pattern without filter but with non @urn attribute sub-attribute  e.g. emails 
        /// </summary>        
        private const string pathSegmentNoFilterUrnSubPattern =
        @"^(?<attrPathSingle>(?!urn:)\w+)";

        /// <summary>
        /// Contains the enterprise Urn v2.0, followed by the name of a supported Scim resource only e.g. urn:ietf:params:scim:schemas:extension:enterprise:2.0:User
        /// </summary>
        private const string enterpriseUrnResourceOnlyPattern =
        @"(?<scimUrnResourceOnly>urn:ietf:params:scim:schemas:extension:enterprise:2\.0)";

        /// <summary>
        /// Contains the Resource only pattern within <see cref="enterpriseUrnResourceOnlyPattern"/>
        /// </summary>
        private const string resourceTypeNameResourceOnlyPattern =
        @"(?<resourceTypeNameResourceOnly>[A-z0-9]+)";

        /// <summary>
        /// Contains the enterprise Urn v2.0.
        /// urn:ietf:params:scim:schemas:extension:enterprise:2.0
        /// </summary>
        private const string enterpriseUrnPattern =
        @"(?<scimUrn>urn:ietf:params:scim:schemas:extension:enterprise:2\.0)";

        /// <summary>
        /// Contains SCIM resource canme within urn:ietf:params:scim:schemas:extension:enterprise:2.0
        /// e.g "User" as seen in : urn:ietf:params:scim:schemas:extension:enterprise:2.0:User
        /// </summary>
        private const string resourceTypeNamePattern =
        @"(?<resourceTypeName>[A-z0-9]+)";

        /// <summary>
        /// The first branch needs a dot, as in "addresses.type", so it is tried before the single
        /// name branch. The "$ref" sub-attribute is allowed only after the dot.
        /// </summary>
        private const string attributeWithOrWithoutSubAttributePattern =
        @"(?<attrPath>[\w]+)\.(?<subAttr>\$ref|[\w]+)|(?<attrPathSingle>\w+)";

        /// <summary>
        /// Filtered clause matcher. used to extract clauses in scim path, when path contains "$..., ... $" e.g. members[$ref eq "/Users/7530b7dd-2108-4e76-a3b5-084acc23b1d6"]
        /// </summary>
        public static readonly string FilterPattern = $"{filterNoPresentOperationPattern}|{filterPresentOnlyOperationPattern}";

        /// <summary>
        /// Path segment pattern. Used to retrieve segments of interest when the path contains a filter.
        /// </summary>
        public static readonly string PathSegmentPattern = $"{attributeFilterAndSubPattern}|{attributeFilterNoSubPattern}";

        /// <summary>
        /// Path segment pattern. Used to retrieve segments of interest when the path contains no filter.        
        /// </summary>
        public static readonly string PathSegmentNoFilterPattern = $"{pathSegmentNoFilterNonUrnSubPattern}|{pathSegmentNoFilterUrnSubPattern}";

        /// <summary>
        /// Urn resource pattern.
        /// </summary>
        private static readonly string enterpriseUrnResourceOnlySegment = $"{enterpriseUrnResourceOnlyPattern}:{resourceTypeNameResourceOnlyPattern}";

        /// <summary>
        /// Urn resource pattern.
        /// </summary>
        private static readonly string enterpriseUrnSegment = $"{enterpriseUrnPattern}:{resourceTypeNamePattern}:({attributeWithOrWithoutSubAttributePattern})";

        /// <summary>
        /// Attribute Sub-Attribute pattern string e.g. urn:ietf:params:scim:schemas:extension:enterprise:2.0:User:addresses.type, urn:ietf:params:scim:schemas:extension:enterprise:2.0:User:addresses
        /// </summary>
        public static readonly string PathEnterpriseUrnResourcePattern = "^" + enterpriseUrnResourceOnlySegment
                                                                + "$|^" + enterpriseUrnSegment + "$";
        /// <summary>
        /// Regex pattern is used to match any complete "[" "]" grouped attribute filters
        ///  it will match "emails[address co "exterprise" ]" 
        ///  ["address co \"something\" " , "address", "", ""]
        /// </summary>
        public static readonly string ArrayFilterMatchPattern =
    @"(?<arrayAttrPath>\w+)\[(?<innerFilterSet>[^\[\]]+)\]|(?:\s*)(?<roundBrackets>[()])(?:\s*)|(?:\s*)(?<other>\S+)(?:\s*)";

        /// <summary>
        /// Regex pattern used to split logical filter tokens from a predicate
        /// as expected in an inner filter expression
        /// as seen in the expression address co "exterprise"
        /// to capture "address", "co", "exterprise"
        /// </summary>
        //Use on single expression statement
        public static readonly string FilterSegmentMatchPattern =
@"(?<leftHand>[\.$\w+]+)(\s+(?<operator>(?i)eq|ne|co|sw|ew|gt|ge|lt|le+)\s+)(?<rightHand>[^\)\(\s]+)|(?<logicalOperator>and|or|not)|(?<roundBrackets>[()])|(?<presentLeftHand>[\.$\w+]+)(?:\s*)(?<presentOperator>pr)(?:\s*)|(?<other>\S+)";    
    }
}

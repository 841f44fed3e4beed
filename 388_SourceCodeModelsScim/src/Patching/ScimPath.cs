using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using SourceCode.Models.Scim.Enums;
using SourceCode.Models.Scim.Extensions;
using SourceCode.Models.Scim.Interfaces;
using SourceCode.Models.Scim.RegularExpressions;

namespace SourceCode.Models.Scim.Patching
{
    public class ScimPath : ScimPathBase
    {
        internal const string RootParentPath = "root";

        internal static readonly Dictionary<string, string> _logicalOperatorMapping = new Dictionary<string, string>
        {
            { " and ", " && " },
            { " or ", " || " },
        };

        private static readonly Lazy<Dictionary<Type, IEqualityComparer<JToken>>> _equalityComparers = new Lazy<Dictionary<Type, IEqualityComparer<JToken>>>(() => new Dictionary<Type, IEqualityComparer<JToken>>()
        {
            { typeof(JTokenValueKeyAndTypeKeyComparer), new JTokenValueKeyAndTypeKeyComparer() },
            { typeof(JTokenValueKeyComparer), new JTokenValueKeyComparer() },
            { typeof(JTokenEqualityComparer), new JTokenEqualityComparer() },
        });

        private static readonly Lazy<JsonSerializerSettings> _serializerSettings = new Lazy<JsonSerializerSettings>(() => new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });

        internal static readonly Lazy<JsonSerializer> _jsonSerializer = new Lazy<JsonSerializer>(() => new JsonSerializer { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });

        internal Operation _operation;
        internal JToken _originalObject;
        internal object _targetObject;
        internal Type _targetType;
        internal ScimPathOperation _scimPathOperation;

        public string AttributePath { get; set; }

        public string FilterPath { get; set; }

        public string SubAttributePath { get; set; }

        public string UrnResourceSubAttributePath { get; set; }

        public string ParsedFilter { get; set; }

        public bool HasChanged { get; private set; }

        public List<ScimPath> NoPathSubOperations { get; private set; }

        internal readonly LinkedList<IAttributeMetadata> _attributeChain = new LinkedList<IAttributeMetadata>();

        protected ScimPath(Type targetType, Operation operation)
        {
            _targetType = targetType ?? throw new ArgumentNullException(nameof(targetType));
            _operation = operation ?? throw new ArgumentNullException(nameof(operation));
            NoPathSubOperations = new List<ScimPath>();

            Initialize();
        }

        internal ScimPath()
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="ScimPath"/> class, based on the target <see cref="ScimResource"/> object. If
        /// <paramref name="operation.Path"/> is <see langword="null"/>, then <paramref name="operation.Value"/> will be parsed.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="ScimResource"/> object which will be patched.</typeparam>
        /// <param name="operation">The <see cref="Operation"/> being performed.</param>
        /// <returns><see cref="ScimPath"/></returns>
        public static IEnumerable<ScimPath> Create<T>(Operation operation) where T : ScimResource
        {
            return Create(typeof(T), operation);
        }

        /// <summary>
        /// Apply a parsed <see cref="ScimPath"/> instance to a <see cref="ScimResource"/> object.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="ScimResource"/> object which will be patched.</typeparam>
        /// <param name="targetObject">The <see cref="ScimResource"/> object instance.</param>
        /// <returns>T.</returns>
        public T Apply<T>(T targetObject) where T : ScimResource
        {
            _targetObject = targetObject ?? throw new ArgumentNullException(nameof(targetObject));

            // Serialize with null and default values omitted, so absent and default-valued
            // attributes look the same in the original and the result; the same settings are used
            // again after the update.
            var target = JObject.Parse(JsonConvert.SerializeObject(targetObject, _serializerSettings.Value));
            // Keep an untouched copy before ApplyPath mutates target, so HasChanged can be worked
            // out afterwards.
            _originalObject = target.DeepClone();

            ApplyPath(target);

            // Round-trip through T so the result is a typed object and any JSON that does not bind
            // to T is dropped before comparing.
            var updatedTarget = target.ToObject<T>();
            if (updatedTarget != null)
            {
                // Serialize again with the same settings so both sides of the comparison are
                // shaped alike; comparing against the raw patched JToken would flag differences
                // that vanish on deserialization.
                var updatedTargetObject = JObject.Parse(JsonConvert.SerializeObject(updatedTarget, _serializerSettings.Value));
                HasChanged = !JToken.DeepEquals(_originalObject, updatedTargetObject);
            }

            return updatedTarget;
        }

        internal static IEnumerable<ScimPath> Create(Type targetType, Operation operation)
        {
            var scimPath = new ScimPath(targetType, operation);
            // A pathless Add or Replace fans out into one child ScimPath per property of Value;
            // this instance then only acts as a container and the children are returned instead.
            return scimPath.NoPathSubOperations.Count == 0 ? new List<ScimPath> { scimPath } : scimPath.NoPathSubOperations;
        }

        /// <summary>
        /// Initialize the <see cref="ScimPath"/> instance.
        /// </summary>
        internal void Initialize()
        {
            InitializeOperation();

            switch (_scimPathOperation)
            {
                // Remove must name its target, so a missing path is a syntax error and Value is
                // never consulted.
                case ScimPathOperation.Remove when string.IsNullOrWhiteSpace(_operation.Path):
                    throw ScimPathErrors.InvalidSyntaxException(null, "path");

                // If Path parameter is not specified, Add or Replace need to see if Value specifies the parameter and value paths.
                // If not Test if there is a Value only.
                case ScimPathOperation.Add or ScimPathOperation.Replace when string.IsNullOrWhiteSpace(_operation.Path) && _operation.Value != null:
                    GetPathFromValue();
                    break;

                default:
                    // Patterns are tried from most to least specific: filter, then plain attribute
                    // or sub-attribute, then resource URN; each later step runs only if the
                    // earlier one left AttributePath empty.
                    GetPathWithValueSelectionFilter();
                    if (string.IsNullOrWhiteSpace(AttributePath))
                    {
                        GetPathWithAttributeOrSubattribute();
                    }

                    if (string.IsNullOrWhiteSpace(AttributePath))
                    {
                        GetPathWithUrn();
                    }

                    break;
            }

            // if there are not path errors and operations, throw an error
            if (string.IsNullOrWhiteSpace(AttributePath) && NoPathSubOperations.Count == 0)
            {
                throw ScimPathErrors.NoTargetExceptionPathOrValue(null);
            }
        }

        internal void InitializeOperation()
        {
            if (string.IsNullOrWhiteSpace(_operation.Op))
            {
                // This is here just in case RequestHelper created Operation directly with invalid Operation string.
                throw ScimPathErrors.InvalidSyntaxException(null, "Operation");
            }

            // Op is matched case-insensitively, so "Add", "ADD" and "add" are equivalent.
            switch (_operation.Op.ToLower())
            {
                case "add":
                    _scimPathOperation = ScimPathOperation.Add;
                    break;

                case "replace":
                    _scimPathOperation = ScimPathOperation.Replace;
                    break;

                case "remove":
                    _scimPathOperation = ScimPathOperation.Remove;
                    break;

                default:
                    throw ScimPathErrors.InvalidSyntaxException(null, _operation.Op);
            }
        }

        /// <summary>
        /// This will search for any path with value filter strings.
        /// </summary>
        internal void GetPathWithValueSelectionFilter()
        {
            if (string.IsNullOrWhiteSpace(_operation.Path))
            {
                // This is the path only scenario, with the Path given in the Value property. This will be handled by GetPathFromValue.
                return;
            }

            // This is a Path and Value scenario.
            foreach (Match match in PatternExpressions.ScimPathPatternWithFilterExpression.Value.Matches(_operation.Path.Trim()))
            {
                AttributePath = match.Groups["attrPath"].Value;
                FilterPath = match.Groups["filterGroup"].Value;
                SubAttributePath = match.Groups["subAttr"].Value;

                // The "NoSub" groups serve the form with no trailing sub-attribute, such as
                // emails[type eq "work"], where the main groups stay empty.
                if (string.IsNullOrWhiteSpace(AttributePath) && string.IsNullOrWhiteSpace(FilterPath))
                {
                    AttributePath = match.Groups["attrPathNoSub"].Value;
                    FilterPath = match.Groups["filterGroupNoSub"].Value;
                }
            }

            // This runs even without a match, but does nothing while AttributePath is empty.
            CollectAttributeMetadata();
            if (!string.IsNullOrWhiteSpace(FilterPath))
            {
                // ConvertFilterString needs the root metadata from CollectAttributeMetadata, so
                // the order here matters.
                ConvertFilterString();
            }
        }

        /// <summary>
        /// If the ValueString contains either a simple attribute or sub attribute.
        /// </summary>
        internal void GetPathWithAttributeOrSubattribute()
        {
            if (string.IsNullOrWhiteSpace(_operation.Path))
            {
                return;
            }

            var matches = PatternExpressions.ScimPathPatternNoFilterExpression.Value.Matches(_operation.Path.Trim());

            // There will be only one match
            if (matches.Count > 0)
            {
                var match = matches[0];

                AttributePath = match.Groups["attrPath"].Value;
                SubAttributePath = match.Groups["subAttr"].Value;

                // A single bare attribute name is captured only by attrPathSingle.
                if (string.IsNullOrWhiteSpace(AttributePath) && string.IsNullOrWhiteSpace(SubAttributePath))
                {
                    AttributePath = match.Groups["attrPathSingle"].Value;
                }
            }

            CollectAttributeMetadata();
        }

        /// <summary>
        /// If the ValueString contains a resource URN.
        /// </summary>
        internal void GetPathWithUrn()
        {
            if (string.IsNullOrWhiteSpace(_operation.Path))
            {
                return;
            }

            var matches = PatternExpressions.ScimResourceUrnPatternExpression.Value.Matches(_operation.Path.Trim());

            // There will be only one match
            if (matches.Count > 0)
            {
                var match = matches[0];

                string scimUrn;
                string resourceTypeName;

                // Test for a resourceUrn only scenario. Need to check this first.
                scimUrn = match.Groups["scimUrnResourceOnly"].Value;
                if (!string.IsNullOrWhiteSpace(scimUrn))
                {
                    resourceTypeName = match.Groups["resourceTypeNameResourceOnly"].Value;
                }
                else
                {
                    scimUrn = match.Groups["scimUrn"].Value;
                    resourceTypeName = match.Groups["resourceTypeName"].Value;
                }

                // For a URN path the attribute after the URN becomes SubAttributePath and the one
                // after that becomes UrnResourceSubAttributePath, so the URN itself is the root
                // attribute.
                SubAttributePath = match.Groups["attrPath"].Value;
                UrnResourceSubAttributePath = match.Groups["subAttr"].Value;
                if (!string.IsNullOrWhiteSpace(scimUrn) && !string.IsNullOrWhiteSpace(resourceTypeName))
                {
                    AttributePath = scimUrn + ":" + resourceTypeName;
                }

                if (string.IsNullOrWhiteSpace(SubAttributePath))
                {
                    // A URN followed by a single attribute, with no further sub-attribute, is
                    // captured only by attrPathSingle.
                    SubAttributePath = match.Groups["attrPathSingle"].Value;
                }
            }

            CollectAttributeMetadata();
        }

        /// <summary>
        /// Get the path and  value from a given Value object.
        /// If the path was not found, the unknown individual operations will be created.
        /// If no targets were found or to operate on, a No Target exception will be thrown.
        /// </summary>
        internal void GetPathFromValue()
        {
            // A pathless Value must be a JSON object; each property becomes its own operation,
            // with the property name as the path.
            var valueToken = ParseValuePath(_operation.Value, JTokenType.Object);
            var properties = valueToken.Children<JProperty>();
            foreach (var property in properties)
            {
                // Get the update value from the full original Value object, not just the Propery.Value
                var updateValue = ((JToken)property.Parent)[property.Name];

                // Null values stored as type JValue w/ Value of null are allowed.
                // Need to convert to that instead of JToken.FromObject(null) which resolves to a JValue w/ Value of null.
                // This is the workaround for doing so.
                if (updateValue.IsNull())
                {
                    updateValue = null;
                }

                // Each sub-operation keeps the parent's Op, so add or replace semantics carry over
                // to every property.
                var newOperation = new Operation()
                {
                    Path = property.Name,
                    Op = _operation.Op,
                    Value = updateValue,
                };

                // This will create individual operations in NoPathSubOperations.
                var scimPaths = Create(_targetType, newOperation);
                NoPathSubOperations.AddRange(scimPaths);
            }
        }

        internal void CollectAttributeMetadata()
        {
            // Metadata is deduplicated on parent path plus canonical path, compared
            // case-insensitively, so repeated lookups reuse one chain node and the chain stays in
            // root-to-leaf order.
            IAttributeMetadata AddAttributeMetadata(Type parentType, string parentPath, string path)
            {
                var currentAttributeMetadata = _attributeChain.FirstOrDefault(x => x.ParentPath.Equals(parentPath, StringComparison.OrdinalIgnoreCase) && x.CanonicalizedPath.Equals(path, StringComparison.OrdinalIgnoreCase));
                if (currentAttributeMetadata == null)
                {
                    currentAttributeMetadata = new AttributeMetadata(parentType, parentPath, path);
                    _attributeChain.AddLast(currentAttributeMetadata);
                }

                return currentAttributeMetadata;
            }

            if (!string.IsNullOrWhiteSpace(AttributePath))
            {
                var attributeMetadata = AddAttributeMetadata(_targetType, RootParentPath, AttributePath);
                // Paths are replaced with their canonical spelling, so later lookups that use ==
                // (which is case-sensitive) find the node.
                AttributePath = attributeMetadata.CanonicalizedPath;

                if (!string.IsNullOrWhiteSpace(SubAttributePath))
                {
                    // For a list attribute the sub-attribute belongs to the element type, for
                    // example the item type of an array and not the array.
                    var parentType = attributeMetadata.ElementType ?? attributeMetadata.Type;
                    var subAttributeMetadata = AddAttributeMetadata(parentType, attributeMetadata.CanonicalizedPath, SubAttributePath);
                    SubAttributePath = subAttributeMetadata.CanonicalizedPath;

                    if (!string.IsNullOrWhiteSpace(UrnResourceSubAttributePath))
                    {
                        var urnResourceAttributeMetadata = AddAttributeMetadata(subAttributeMetadata.Type, subAttributeMetadata.CanonicalizedPath, UrnResourceSubAttributePath);
                        UrnResourceSubAttributePath = urnResourceAttributeMetadata.CanonicalizedPath;
                    }
                }
            }
        }

        /// <summary>
        /// Converts the attribute method string to a dynamic linq expression string.
        /// </summary>
        internal void ConvertFilterString()
        {
            var filterString = FilterPath;
            filterString = ConvertFilterItems(filterString);
            filterString = ConvertLogicalOperator(filterString);

            // This assumes AttributePath resolved to a root attribute that has an ElementType,
            // which means the filter target must be a multi-valued attribute.
            var attributeMetadata = _attributeChain.FirstOrDefault(x => x.CanonicalizedPath == AttributePath && x.ParentPath == RootParentPath);

            // Convert the filterstring to dynamic linq "{Type} => x.{Attribute}.{Operator}({Value}".
            ParsedFilter = attributeMetadata.ElementType.Name + " => " + filterString;
        }

        internal string ConvertLogicalOperator(string operatorPath)
        {
            // The mapping keys carry surrounding spaces so only standalone "and"/"or" words are
            // replaced, not letters inside names; PadFilterString makes this work at the string
            // edges.
            return ApplyMapping(operatorPath, _logicalOperatorMapping);
        }

        internal string PadFilterString(string filterString)
        {
            // Spacing around parentheses lets filter items and logical operators next to a bracket
            // be matched as separate tokens.
            filterString = filterString.Replace("(", " ( ").Replace(")", " ) ");

            // Pad start and end with space.
            return " " + filterString + " ";
        }

        internal string ConvertFilterItems(string filterString)
        {
            var convertedfilterString = PadFilterString(filterString);
            var filters = new Dictionary<int, ScimPathFilter>();

            // filter matches are added to the filters dictionary and the source string gets updated
            // Normalize filters with {X}, where X is the filter dictionary index
            var attributeMetadata = _attributeChain.FirstOrDefault(x => x.CanonicalizedPath == AttributePath && x.ParentPath == RootParentPath);
            var filterMatches = PatternExpressions.FilterPatternExpression.Value.Matches(convertedfilterString);
            var count = 0;
            foreach (Match filterMatch in filterMatches)
            {
                ScimPathFilter filter = null;
                if (!string.IsNullOrWhiteSpace(filterMatch.Groups["property"].Value))
                {
                    filter = new ScimPathFilter(filterMatch.Groups["property"].Value, filterMatch.Groups["operator"].Value, filterMatch.Groups["value"].Value, attributeMetadata.ElementType);
                }
                else
                {
                    filter = new ScimPathFilter(filterMatch.Groups["prProperty"].Value, filterMatch.Groups["prOperator"].Value, null, attributeMetadata.ElementType);
                }

                filters.Add(count, filter);
                // Each matched item becomes a numbered placeholder, so the linq text put in later
                // cannot be matched again by the filter pattern. Replace changes every occurrence,
                // so repeated identical items all get the first index and later entries have
                // nothing left to replace.
                convertedfilterString = convertedfilterString.Replace(filterMatch.Value, $" {{{count}}} ");
                count++;
            }

            // Now replace the {X} with the dynamic linq filter method
            foreach (var filter in filters)
            {
                // A filter whose ToLinqPath gives null leaves an empty spot in the expression.
                convertedfilterString = convertedfilterString.Replace($"{{{filter.Key}}}", filter.Value.ToLinqPath() ?? "");
            }

            return convertedfilterString;
        }

        /// <summary>
        /// Apply the <see cref="ScimPath"/> instance to the <see cref="JToken"/> target.
        /// </summary>
        /// <param name="target">The <see cref="JToken"/> target.</param>
        /// <exception cref="ScimPathException">
        /// Invalid filter results, multiple return or no return.
        /// </exception>
        internal void ApplyPath(JToken target)
        {
            // If the filter results in multiple paths, this will give us the filter results and corresponding attribute metadata
            // If the filter result could not be found, the attribute metadata will be used and null ref for filter result.
            JContainer filterResult = null;
            if (!string.IsNullOrWhiteSpace(ParsedFilter))
            {
                // The filter runs against the typed _targetObject, not the JToken, so Apply must
                // set _targetObject before this point.
                filterResult = GetFilterResults();
            }

            // The working set pairs the filter matches, or null, with the metadata chain; the
            // attribute type it reports picks the update strategy.
            var compositeMetadata = new AttributeMetadataWorkingSet(filterResult, _attributeChain);
            UpdateTarget(target, compositeMetadata);
        }

        internal void UpdateTarget(JToken target, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            var targetAttributeType = attributeWorkingSet.GetTargetAttributeType();
            switch (targetAttributeType)
            {
                case ScimPathTargetAttributeType.SingleValueAttribute:
                    UpdateSingleValueAttribute(target, attributeWorkingSet);
                    break;

                case ScimPathTargetAttributeType.ComplexValueAttribute:
                    UpdateComplexValueAttribute(target, attributeWorkingSet);
                    break;

                case ScimPathTargetAttributeType.MultiValueAttribute:
                    UpdateMultiValueAttribute(target, attributeWorkingSet);
                    break;

                default:
                    throw new InvalidOperationException("Unsupported TargetAttributeType: " + targetAttributeType.ToString());
            }
        }

        internal void UpdateSingleValueAttribute(JToken target, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            switch (_scimPathOperation)
            {
                case ScimPathOperation.Add or ScimPathOperation.Replace:
                    // add/set the new value
                    var updateValue = CreateUpdateValue(ScimPathTargetAttributeType.SingleValueAttribute, attributeWorkingSet.Current) as JProperty;

                    // this is for adding a property to a type
                    // Example:
                    // replace the Name.GivenName property of each item in the array where the Emails.Value property starts with iamtest1@
                    // filter results are multiple (from linq)
                    if (attributeWorkingSet.FilterResult.IsNull())
                    {
                        // if parent is null or empty create container
                        InitializeNullAttributes(target, out var targetItem, attributeWorkingSet);
                        SetSingleValueAttribute(targetItem?.Parent, targetItem, updateValue as JProperty, attributeWorkingSet.Current); // set the value
                    }
                    else
                    {
                        // With a filter: set the attribute on every matched array item.
                        SetArraySingleValueAttribute(target, updateValue, attributeWorkingSet);
                    }

                    break;

                case ScimPathOperation.Remove:
                    // remove
                    if (attributeWorkingSet.FilterResult.IsNull())
                    {
                        SetAttributesNull(target, attributeWorkingSet);
                    }
                    else
                    {
                        // remove arrayValue
                        RemoveArraySingleValueAttributes(target, attributeWorkingSet);
                    }

                    break;

                default:
                    throw ScimPathErrors.InvalidSyntaxException(null, _scimPathOperation.ToString());
            }
        }

        internal void UpdateMultiValueAttribute(JToken target, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            JToken updateValue;
            switch (_scimPathOperation)
            {
                case ScimPathOperation.Add or ScimPathOperation.Replace:
                    updateValue = CreateUpdateValue(ScimPathTargetAttributeType.MultiValueAttribute, attributeWorkingSet.Current);
                    break;

                case ScimPathOperation.Remove:
                    // on a remove the update value is empty
                    updateValue = null;
                    break;

                default:
                    throw ScimPathErrors.InvalidSyntaxException(null, _operation.Op);
            }

            Merge(target, updateValue, attributeWorkingSet);
        }

        internal void UpdateComplexValueAttribute(JToken target, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            // The value is built before the switch, so for Remove it comes from whatever Value is,
            // normally null.
            var updateValue = CreateUpdateValue(ScimPathTargetAttributeType.ComplexValueAttribute, attributeWorkingSet.Current);

            switch (_scimPathOperation)
            {
                case ScimPathOperation.Add:
                    if (attributeWorkingSet.FilterResult.IsNull())
                    {
                        InitializeNullAttributes(target, out var targetItem, attributeWorkingSet);
                        SetComplexValueAttribute(targetItem, updateValue, attributeWorkingSet.Current);
                    }
                    else
                    {
                        // this is for adding a complex attribute to a list
                        // Example:
                        // Set Emails[Type eq "work"] = { "type":"work", value: "joe@company.example", isPrimary: "false"}
                        SetArrayComplexValueAttributes(target, updateValue, attributeWorkingSet);
                    }

                    break;

                case ScimPathOperation.Replace:
                    if (attributeWorkingSet.FilterResult.IsNull())
                    {
                        // Everything is replaced with the value
                        MergeComplexValueAttribute(target, updateValue, attributeWorkingSet);
                    }
                    else
                    {
                        // Everything but the type is replaced with the value
                        MergeArrayComplexValueAttributes(target, updateValue, attributeWorkingSet);
                    }

                    break;

                case ScimPathOperation.Remove:
                    if (attributeWorkingSet.FilterResult.IsNull())
                    {
                        SetAttributesNull(target, attributeWorkingSet);
                    }
                    else
                    {
                        RemoveArrayComplexValueAttributes(target, attributeWorkingSet);
                    }

                    break;

                default:
                    throw ScimPathErrors.InvalidSyntaxException(null, _operation.Op);
            }
        }

        internal IQueryable ExecuteFilter()
        {
            var attributeMetadata = _attributeChain.FirstOrDefault(x => x.CanonicalizedPath == AttributePath && x.ParentPath == RootParentPath);
            Expression expression = null;
            try
            {
                // The parse runs on every apply; a syntax error surfaces as a SCIM invalid-filter
                // error and not as a linq exception.
                expression = DynamicExpressionParser.ParseLambda(attributeMetadata.ElementType, typeof(bool), ParsedFilter);
            }
            catch (System.Linq.Dynamic.Core.Exceptions.ParseException ex)
            {
                throw ScimPathErrors.InvalidFilterExceptionParse(ex, ParsedFilter);
            }

            // The filter runs on the CLR object's property, which must be an array; a null array
            // gives an empty result, and that is reported as no target.
            var targetArray = (Array)attributeMetadata.PropertyInfo.GetValue(_targetObject);
            IQueryable filterResult = Enumerable.Empty<object>().AsQueryable();

            if (targetArray != null)
            {
                var query = ((IEnumerable)targetArray).AsQueryable();
                filterResult = query.Provider.CreateQuery(GetWhereExpression(expression, query, attributeMetadata.ElementType));
            }

            return filterResult;
        }

        internal JContainer GetFilterResults()
        {
            // Matches are serialized with the same null and default skipping as the target, so
            // JToken.DeepEquals in UpdateWithFilterResult can line them up with the target items.
            var filterResult = JArray.FromObject(ExecuteFilter(), _jsonSerializer.Value);
            ValidateNotTargetFilterResult(filterResult);

            return filterResult;
        }

        internal void ValidateNotTargetFilterResult(JContainer filterResult)
        {
            // A filter that matches nothing is an error and never a silent no-op.
            if (filterResult.IsEmpty())
            {
                throw ScimPathErrors.NoTargetExceptionPathOrValue(null);
            }
        }

        internal ScimPathTargetAttributeType GetTargetAttributeType(Type type)
        {
            var attributeType = ScimPathTargetAttributeType.SingleValueAttribute;

            // Arrays are multi-valued; other types with TypeCode.Object, including string-free
            // classes, are complex; primitives, strings and enums are single values.
            if (type.IsArray)
            {
                attributeType = ScimPathTargetAttributeType.MultiValueAttribute;
            }
            else if (Type.GetTypeCode(type) == TypeCode.Object)
            {
                attributeType = ScimPathTargetAttributeType.ComplexValueAttribute;
            }

            return attributeType;
        }

        internal MethodCallExpression GetWhereExpression(Expression expression, IQueryable source, Type elementType)
        {
#pragma warning disable CA1505 // Avoid unmaintainable code
#pragma warning disable CA1507 // Use nameof to express symbol names
            // This builds Queryable.Where(source, lambda) by hand because the element type is only
            // known at run time.
            return Expression.Call(
                typeof(Queryable),
                "Where",
                new[] { elementType },
                source.Expression,
                Expression.Quote(expression));
#pragma warning restore CA1507 // Use nameof to express symbol names
#pragma warning restore CA1505 // Avoid unmaintainable code
        }

        internal void ValidateReadOnly(string path, PropertyMutability propertyMutability)
        {
            if (propertyMutability == PropertyMutability.ReadOnly)
            {
                throw ScimPathErrors.MutablilityException(null, propertyMutability, path);
            }
        }

        internal void ValidateImmutable(JToken currentValue, JToken newValue, string path, PropertyMutability propertyMutability)
        {
            if (propertyMutability == PropertyMutability.Immutable)
            {
                // An immutable attribute may be set once while it is null or empty, and may be
                // "changed" to an equal value; any other change throws.
                if (currentValue.IsNullOrEmpty())
                {
                    return;
                }

                // The comparison ignores null properties and nesting order, so a value resent with
                // only null noise still counts as unchanged.
                if (DeepEqualsJToken(currentValue, newValue))
                {
                    return;
                }

                throw ScimPathErrors.MutablilityException(null, propertyMutability, path);
            }
        }

        internal void ValidateMutability(JToken currentValue, JToken newValue, string path, PropertyMutability propertyMutability)
        {
            ValidateReadOnly(path, propertyMutability);
            ValidateImmutable(currentValue, newValue, path, propertyMutability);
        }

        internal void ValidateReadOnlySubAttributes(JObject value, IAttributeMetadata attributeMetadata)
        {
            foreach (var propertyValue in value.Children<JProperty>())
            {
                // Unknown sub-attribute names are rejected as invalid paths, not ignored.
                var valueAttributeMetadata = attributeMetadata.SubAttributeInfo.FirstOrDefault(x => x.CanonicalizedPath.ToLower() == propertyValue.Name.ToLower()) ?? throw ScimPathErrors.InvalidPathException(null, propertyValue.Name);

                ValidateReadOnly(propertyValue.Name, valueAttributeMetadata.Mutability);
            }
        }

        internal void ValidateImmutableSubAttributes(JObject target, JObject updateValue, IAttributeMetadata attributeMetadata, bool update)
        {
            foreach (var updateProperty in updateValue.Children<JProperty>())
            {
                // Matching is case-insensitive, but the target is read and written with the
                // update's own property spelling.
                var valueAttributeMetadata = attributeMetadata.SubAttributeInfo?.FirstOrDefault(x => x.CanonicalizedPath.ToLower() == updateProperty.Name.ToLower())
                    ?? throw ScimPathErrors.InvalidPathException(null, updateProperty.Name);

                var currentValue = target[updateProperty.Name];
                if (currentValue != null)
                {
                    ValidateImmutable(currentValue, updateProperty.Value, updateProperty.Name, valueAttributeMetadata.Mutability);
                }

                // When update is true each property is written right after its own check, so a
                // later property that fails leaves the earlier ones already changed.
                if (update)
                {
                    target[updateProperty.Name] = updateProperty.Value;
                }
            }
        }

        internal void ValidateRequiredMultiValueAttribute(int targetArrayCount, int itemsToRemoveCount, IAttributeMetadata attributeMetadata)
        {
            // Removing a required multi-valued attribute is refused only when every item would go;
            // removing some of them is allowed.
            if (targetArrayCount == itemsToRemoveCount && attributeMetadata.Required)
            {
                throw ScimPathErrors.InvalidValueExceptionRemoveRequiredAttribute(null, attributeMetadata.ParentType.Name, new List<string> { attributeMetadata.CanonicalizedPath });
            }
        }

        internal void ValidateRequired(JToken updateValue, string path, IAttributeMetadata attributeMetadata)
        {
            // Only the exact attribute named by the path is checked; a null for a different path
            // passes.
            if (updateValue.IsNull() && attributeMetadata.CanonicalizedPath.ToLower() == path.ToLower() && attributeMetadata.Required)
            {
                throw ScimPathErrors.InvalidValueExceptionRemoveRequiredAttribute(null, attributeMetadata.ParentType.Name, new List<string> { path });
            }
        }

        public void ValidateRequiredSubAttributes(JObject updateValue, string targetName, IEnumerable<string> requiredAttributes)
        {
            var intersect = updateValue.Children<JProperty>().Select(x => x.Name).Intersect(requiredAttributes);

            // Every required sub-attribute must be present and non-empty. A type with no required
            // ones passes, since both counts are zero.
            if (intersect.Count() == requiredAttributes.Count())
            {
                foreach (var subValue in intersect)
                {
                    if (updateValue[subValue].IsNullOrEmpty())
                    {
                        throw ScimPathErrors.InvalidValueExceptionRequiredAttributeNotSet(null, targetName, requiredAttributes);
                    }
                }
            }
            else
            {
                throw ScimPathErrors.InvalidValueExceptionRequiredAttributeNotSet(null, targetName, requiredAttributes);
            }
        }

        internal void SetAttributesNull(JToken target, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            foreach (var attributeMetadata in attributeWorkingSet.AttributeChain)
            {
                // A null link anywhere on the way means there is nothing to clear, so it returns
                // without touching the target.
                if (target[attributeMetadata.CanonicalizedPath].IsNull())
                {
                    return;
                }

                if (attributeMetadata == attributeWorkingSet.Current)
                {
                    SetAttributeNull(target, attributeMetadata.CanonicalizedPath, attributeMetadata);
                    break;
                }

                target = target[attributeMetadata.CanonicalizedPath];
            }
        }

        internal void SetAttributeNull(JToken target, string path, IAttributeMetadata attributeMetadata)
        {
            if (attributeMetadata.Mutability != PropertyMutability.DisplayOnly)
            {
                // Value types are reset to their CLR default, for example 0 or false, and not to
                // null, so the result still deserializes into the model.
                var updateValue = JToken.FromObject(attributeMetadata.Type.GetDefault() ?? JValue.CreateNull(), _jsonSerializer.Value);
                ValidateRequired(updateValue, path, attributeMetadata);
                ValidateMutability(target[path], updateValue, path, attributeMetadata.Mutability);
                target[path] = updateValue;
            }
        }

        /// <summary>
        /// Initialize target for parent null exceptions.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="targetItem">The target item.</param>
        /// <param name="attributeWorkingSet">The composite metadata.</param>
        public void InitializeNullAttributes(JToken parent, out JToken targetItem, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            targetItem = parent;
            foreach (var attributeMetadata in attributeWorkingSet.AttributeChain)
            {
                // Value types do not accept null assignments/initialization. The value will be overwrittern or removed later so we should return.
                if (targetItem.Type == JTokenType.Array)
                {
                    return;
                }

                // Read-only attributes are never created, so ValidateReadOnly later sees the null
                // path and not a freshly made container.
                if (targetItem[attributeMetadata.CanonicalizedPath].IsNull() && attributeMetadata.Mutability != PropertyMutability.ReadOnly)
                {
                    switch (GetTargetAttributeType(attributeMetadata.Type))
                    {
                        case ScimPathTargetAttributeType.SingleValueAttribute:
                        case ScimPathTargetAttributeType.ComplexValueAttribute:
                            // Single-value attributes also get an empty JObject as a placeholder;
                            // SetSingleValueAttribute later swaps it for the real value.
                            targetItem[attributeMetadata.CanonicalizedPath] = new JObject();
                            break;

                        case ScimPathTargetAttributeType.MultiValueAttribute:
                            targetItem[attributeMetadata.CanonicalizedPath] = new JArray();
                            break;
                    }
                }

                targetItem = targetItem[attributeMetadata.CanonicalizedPath];

                // if attributeMetadata is the one we want, return
                if (attributeMetadata == attributeWorkingSet.Current)
                {
                    return;
                }
            }
        }

        public void SetSingleValueAttribute(JToken parent, JToken target, JProperty property, IAttributeMetadata attributeMetadata)
        {
            // Display-only attributes are skipped silently and do not throw.
            if (attributeMetadata.Mutability != PropertyMutability.DisplayOnly)
            {
                ValidateRequired(property.Value, property.Name, attributeMetadata);
                ValidateMutability(target, property.Value, attributeMetadata.CanonicalizedPath, attributeMetadata.Mutability);

                // If target.IsNull() then the property is initialized, otherwise it's a JSON.NET JValue so replace it.
                if (target.IsNull())
                {
                    (parent as JObject).Add(property);
                }
                else
                {
                    target.Replace(property.Value);
                }
            }
        }

        internal void SetComplexValueAttribute(JToken target, JToken updateValue, IAttributeMetadata attributeMetadata)
        {
            ValidateRequired(updateValue, attributeMetadata.CanonicalizedPath, attributeMetadata);
            ValidateMutability(target, updateValue, attributeMetadata.CanonicalizedPath, attributeMetadata.Mutability);
            var targetName = attributeMetadata.ElementType?.Name ?? attributeMetadata.Type.Name;
            // A complex value must be supplied whole: every required sub-attribute has to be in
            // the new object.
            var requiredAttributes = attributeMetadata.SubAttributeInfo.Where(x => x.Required).Select(x => x.CanonicalizedPath);
            ValidateRequiredSubAttributes(updateValue as JObject, targetName, requiredAttributes);
            ValidateReadOnlySubAttributes(updateValue as JObject, attributeMetadata);
            // Replace swaps the whole object, so sub-attributes not in updateValue are dropped;
            // MergeComplexValueAttribute is the variant that keeps them.
            target.Replace(updateValue);
        }

        internal void SetComplexValueSubAttributes(JToken target, JToken updateValue, IAttributeMetadata attributeMetadata)
        {
            foreach (var property in updateValue.Children<JProperty>())
            {
                var valueAttributeMetadata = attributeMetadata.SubAttributeInfo.FirstOrDefault(x => x.CanonicalizedPath.ToLower() == property.Name.ToLower())
                    ?? throw ScimPathErrors.InvalidPathException(null, property.Name);

                var updateSubValue = updateValue[property.Name];
                var targetSubValue = target[valueAttributeMetadata.CanonicalizedPath];

                // Recursion happens only when both sides are objects; otherwise the update is
                // written as a plain value, so an object can replace a scalar.
                if (!targetSubValue.IsNullOrEmpty() && updateSubValue.Type == JTokenType.Object)
                {
                    SetComplexValueSubAttributes(targetSubValue, updateSubValue, new AttributeMetadata(valueAttributeMetadata));
                }
                else
                {
                    SetSingleValueAttribute(target, targetSubValue, property, new AttributeMetadata(valueAttributeMetadata));
                }
            }
        }

        internal void MergeComplexValueAttribute(JToken target, JToken updateValue, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            InitializeNullAttributes(target, out var targetItem, attributeWorkingSet);
            var attributeMetadata = attributeWorkingSet.Current;
            ValidateRequired(updateValue, attributeMetadata.CanonicalizedPath, attributeMetadata);
            ValidateMutability(targetItem, updateValue, attributeMetadata.CanonicalizedPath, attributeMetadata.Mutability);
            // Replace without a filter merges property by property, keeping sub-attributes the
            // update does not name.
            SetComplexValueSubAttributes(targetItem, updateValue, attributeMetadata);
        }

        internal void Merge(JToken target, JToken updateValue, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            InitializeNullAttributes(target, out var targetItem, attributeWorkingSet);
            var attributeMetadata = attributeWorkingSet.Current;
            ValidateMutability(targetItem, updateValue, attributeMetadata.CanonicalizedPath, attributeMetadata.Mutability);

            // An empty or null list means clearing the whole attribute; the required and
            // mutability checks above still run first.
            if (updateValue.IsNullOrEmpty())
            {
                SetAttributesNull(target, attributeWorkingSet);
                return;
            }

            // verify there are no required sub attributes missing
            // this anon method handles sub attr
            var requiredAttributes = attributeMetadata.SubAttributeInfo.Where(x => x.Required).Select(x => x.CanonicalizedPath);

            // Each new item must carry its required sub-attributes and no read-only ones before
            // anything is merged, so a bad item stops the merge with the target untouched.
            foreach (JObject updateItem in updateValue.Children<JObject>())
            {
                ValidateRequiredSubAttributes(updateItem, attributeMetadata.ElementType.Name, requiredAttributes);
                ValidateReadOnlySubAttributes(updateItem, attributeMetadata);
            }

            MergeInternal(targetItem as JArray, updateValue as JArray, attributeWorkingSet);
        }

        internal void MergeInternal(JArray targetArray, JArray updateArray, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            // There isn't any filtering since we are merging the entire attribute. Filtering happens only on individual attributes.
            // This is the main difference between "root" Add/Replace; with a path (for multivalue attributes), versus individual list item paths.
            // So with this difference it's safe to clear the target here first (since we are  on a valid Op Replace here).
            if (_scimPathOperation == ScimPathOperation.Remove)
            {
                // An operation can have many paths, but path should be removed one at a time if new behaviour is desired.
                // Since this is the original behaviour and users may expect it, only do an if at root level and not inside MergeInternal loop.
                return;
            }
            else if (_scimPathOperation == ScimPathOperation.Replace)
            {
                // Replace throws out the existing items so the list ends up as exactly the
                // update's items, merged below.
                targetArray.Clear();
            }

            // The comparer decides which items count as the same, for example by value and type;
            // without one the whole token is compared.
            var comparer = GetJTokenEqualityComparer(attributeWorkingSet.Current.ElementJTokenComparerType);

            // Let's find the last primary attribute we have. For now, we will just pick the last one of them.
            // Alternatively if ambiguos, we could possibly throw an exception?
            JObject lastPrimaryAttribute = null;
            string isPrimaryAttributePath = string.Empty;
            if (attributeWorkingSet.Current.ElementTypeSupportsPreferedValue)
            {
                // see if our update array has at least one primary attribute.
                var primaryProperty = attributeWorkingSet.Current.SubAttributeInfo?.FirstOrDefault(x => x.Name.Equals("IsPrimary", StringComparison.OrdinalIgnoreCase));
                isPrimaryAttributePath = primaryProperty?.CanonicalizedPath;
                // Of several items flagged primary, the last one wins; items with no flag, or an
                // empty one, do not count.
                lastPrimaryAttribute = updateArray.Children<JObject>().LastOrDefault(x => x.IsNullOrEmpty() ? false : x[primaryProperty?.CanonicalizedPath].IsNullOrEmpty() ? false : x.Value<bool>(primaryProperty?.CanonicalizedPath));
            }

            foreach (var updateArrayItem in updateArray.Children<JObject>())
            {
                if (lastPrimaryAttribute != null && updateArrayItem == lastPrimaryAttribute)
                {
                    // Earlier primary flags, including ones just added from this update, are
                    // cleared before the winning item is placed, so at most one stays primary.
                    ToggleBooleanArrayItemAttributes(targetArray, isPrimaryAttributePath, false);
                }

                // within an array, there cannot be objects that are duplicates of one another
                // if any are duplicates, then the newest value will replace the older one
                var targetArrayItem = targetArray.FirstOrDefault(x => comparer.Equals(x, updateArrayItem));
                if (targetArrayItem == null)
                {
                    targetArray.Add(updateArrayItem);
                }
                else
                {
                    // immutability check is valid, individual items
                    if (!DeepEqualsJToken(targetArrayItem, updateArrayItem))
                    {
                        ValidateImmutableSubAttributes(targetArrayItem as JObject, updateArrayItem, attributeWorkingSet.Current, true);
                    }
                }
            }
        }

        internal void UpdateWithFilterResult(ScimPathArrayAction arrayAction, JToken targetArray, JToken updateValue, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            var attributeMetadata = attributeWorkingSet.Current;
            var last = attributeWorkingSet.FilterResult.Count - 1;

            for (int i = 0; i < attributeWorkingSet.FilterResult.Count; i++)
            {
                var filterItem = attributeWorkingSet.FilterResult[i];

                // Items are matched to the target by full JSON equality, which depends on both
                // sides being serialized with the same settings.
                for (int j = 0; j < targetArray.Count(); j++)
                {
                    var targetItem = targetArray[j];

                    if (JToken.DeepEquals(targetItem, filterItem))
                    {
                        // Toggle isPrimary flags to false since we are setting a new primary.
                        // If filter result is from an else path, should not go down this path.
                        if (i == last && ShouldTogglePrimary(updateValue, attributeWorkingSet, out var attributePath))
                        {
                            ToggleBooleanArrayItemAttributes(targetArray as JArray, attributePath, false);
                        }

                        switch (arrayAction)
                        {
                            case ScimPathArrayAction.SetSingle:
                                // Each item gets its own clone, because attaching one JToken to
                                // several parents would move it.
                                SetSingleValueAttribute(targetItem, targetItem[attributeMetadata.CanonicalizedPath], updateValue.DeepClone() as JProperty, attributeMetadata);
                                break;

                            case ScimPathArrayAction.SetComplex:
                                SetComplexValueAttribute(targetItem, updateValue.DeepClone(), attributeMetadata);
                                break;

                            case ScimPathArrayAction.RemoveSingle:
                                SetAttributeNull(targetItem, attributeMetadata.CanonicalizedPath, attributeMetadata);
                                break;

                            case ScimPathArrayAction.RemoveComplex:
                                // Removing breaks out of the inner loop at once, so the shifted
                                // index is never used.
                                targetItem.Remove();
                                break;

                            case ScimPathArrayAction.MergeComplex:
                                SetComplexValueSubAttributes(targetItem, updateValue.DeepClone(), attributeMetadata);
                                break;
                        }

                        break;
                    }
                }
            }
        }

        private bool ShouldTogglePrimary(JToken updateValue, AttributeMetadataWorkingSet attributeWorkingSet, out string attributePath)
        {
            var attributeMetadata = attributeWorkingSet.Current;
            attributePath = string.Empty;

            if (updateValue is null)
            {
                return false;
            }

            // validate we are using a complex property and it supports primary flag. Then verify we are setting an "isprimary:true" subproperty.
            // the current will be a list (containing primary flag), so we can check its sub attributes.
            if (attributeMetadata.ElementTypeSupportsPreferedValue)
            {
                var primaryProperty = attributeMetadata.SubAttributeInfo?.FirstOrDefault(x => x.Name.Equals("IsPrimary", StringComparison.OrdinalIgnoreCase));
                // Only an explicit true isPrimary in the update triggers the reset; false or
                // missing leaves the other items alone.
                if (primaryProperty != null && !updateValue[primaryProperty.CanonicalizedPath].IsNullOrEmpty() && updateValue.Value<bool>(primaryProperty.CanonicalizedPath))
                {
                    attributePath = primaryProperty.CanonicalizedPath;
                    return true;
                }
            }
            else
            {
                // this is the evil flow where the customer filtered by a non primary, i.e: type eq "work" but is setting the isprimary flag to true.
                // we need to validate that IsPrimary flag is set "true", as with that type of flow we should toggle primary flags to false.

                // First validate we have a primary attribute.
                if (attributeWorkingSet.First.ElementTypeSupportsPreferedValue)
                {
                    // Validate we are on a primary property.
                    var isPrimary = attributeMetadata.PropertyInfo.Name.Equals("IsPrimary", StringComparison.OrdinalIgnoreCase);

                    // Validate we have a primary true flag in the patch, i.e: op: replace, path: emails.[type eq "work"].isprimary, value: true
                    var updateValueIsPrimary = updateValue is JProperty updateProperty && updateProperty.Value.Type == JTokenType.Boolean && updateProperty.Value.Value<bool>();

                    if (isPrimary && updateValueIsPrimary)
                    {
                        attributePath = attributeMetadata.CanonicalizedPath;
                        return true;
                    }
                }
            }

            return false;
        }

        internal void ToggleBooleanArrayItemAttributes(JArray targetArray, string attributePath, bool toggle)
        {
            foreach (var arrayNode in targetArray)
            {
                if (!arrayNode.IsNullOrEmpty() && !arrayNode[attributePath].IsNullOrEmpty() && arrayNode[attributePath].Value<bool>() != toggle)
                {
                    // Only items that hold a boolean flag are changed; items without one are left
                    // without it.
                    arrayNode[attributePath] = toggle;
                }
            }
        }

        /// <summary>
        /// This will replace everything with the exception of the attribute to the right of the filtered attribute(s).
        /// Example for filter of type[Type eq "home"].value and empty update value:
        ///     Target: "{type": "work", "value": "jsmith@company.example", "isPrimary":true}, {type":"home", "value": "jm@company.example"}
        ///     Result for using PATCH with op 'replace', path 'emails[type eq "home"].value', value "":
        ///         "{type": "work", "value": "jm@company.example", isPrimary:true}, {type":"home", "value": "hm@company.example"}
        ///     Result for below, via Merge:
        ///         "{type": "work", "value": "", "isPrimary":false}, {type":"home", "value": ""}
        /// </summary>
        internal void MergeArrayComplexValueAttributes(JToken target, JToken updateValue, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            if (updateValue.Type == JTokenType.Array)
            {
                // A filtered path selects single items, so an array value is rejected.
                throw ScimPathErrors.InvalidValueExceptionParseValue(null, updateValue);
            }

            if (updateValue.IsNull())
            {
                // (a1) remove
                RemoveArrayComplexValueAttributes(target, attributeWorkingSet);
            }
            else
            {
                // (a2) replace - everything but Type is replaced. The rest are removed.
                var targetArray = target[attributeWorkingSet.First.CanonicalizedPath];
                UpdateWithFilterResult(ScimPathArrayAction.MergeComplex, targetArray, updateValue, attributeWorkingSet);
            }
        }

        internal void SetArraySingleValueAttribute(JToken target, JProperty updateValue, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            InitializeNullAttributes(target, out var targetItem, attributeWorkingSet);
            UpdateWithFilterResult(ScimPathArrayAction.SetSingle, targetItem, updateValue, attributeWorkingSet);
        }

        /// <summary>
        /// This will replace the complex attribute, based of the update value.
        /// If the array attribute is a primary attribute. The rest of the primary flags will be set false.
        /// Example for filter of type[Type eq "home"].value and IsPrimary flag &amp; update value sent:
        ///     Target:
        ///         {"type": "work", "value": "jsmith@company.example", "isPrimary":true}, {"type":"home", "value": "jm@company.example"}
        ///     Result for using PATCH with op 'replace', path 'emails[type eq "work"]', value {"type":"work", "value":"hsmith@company.example", isPrimary":false}:
        ///         {"type": "work", "value": "hsmith@company.example", isPrimary:false}, {"type":"home", "value": "jm@company.example"}
        ///     Result for below, via Set:
        ///         {"type": "work", "value": "jsmith@company.example", isPrimary:false}, {"type":"home", "value": "jm@company.example"}
        /// </summary>
        /// <param name="target"></param>
        /// <param name="updateValue"></param>
        /// <param name="attributeWorkingSet"></param>
        internal void SetArrayComplexValueAttributes(JToken target, JToken updateValue, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            if (updateValue.Type == JTokenType.Array)
            {
                throw ScimPathErrors.InvalidValueExceptionParseValue(null, updateValue);
            }

            InitializeNullAttributes(target, out var targetItem, attributeWorkingSet);
            UpdateWithFilterResult(ScimPathArrayAction.SetComplex, targetItem, updateValue, attributeWorkingSet);
        }

        internal void RemoveArrayComplexValueAttributes(JToken target, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            var targetArray = target[attributeWorkingSet.First.CanonicalizedPath];
            var attributeMetadata = attributeWorkingSet.Current;
            // The count check runs before anything is removed, so refusing to drop the last
            // required item changes nothing.
            ValidateRequiredMultiValueAttribute(targetArray.Count(), attributeWorkingSet.FilterResult.Count, attributeWorkingSet.Current);
            ValidateImmutable(targetArray, null, attributeMetadata.CanonicalizedPath, attributeMetadata.Mutability);
            UpdateWithFilterResult(ScimPathArrayAction.RemoveComplex, targetArray, null, attributeWorkingSet);
        }

        internal void RemoveArraySingleValueAttributes(JToken target, AttributeMetadataWorkingSet attributeWorkingSet)
        {
            var targetArray = target[attributeWorkingSet.First.CanonicalizedPath];
            UpdateWithFilterResult(ScimPathArrayAction.RemoveSingle, targetArray, null, attributeWorkingSet);
        }

        /// <summary>
        /// Method for parsing the Value in 'op' attribute of the patch request payload.
        /// </summary>
        /// <param name="valuePath">Value to be parsed.</param>
        /// <param name="jTokenType">Type to parse the Value as. </param>
        /// <returns></returns>
        internal JToken ParseValuePath(object valuePath, JTokenType jTokenType)
        {
            // Tokens are used as they are; anything else is parsed from its string form, so a CLR
            // object whose ToString is not JSON fails with a value parse error.
            if (valuePath is JToken jToken)
            {
                return jToken;
            }
            else
            {
                try
                {
                    switch (jTokenType)
                    {
                        case JTokenType.Object:
                            return JObject.Parse(valuePath.ToString());

                        case JTokenType.Array:
                            return JArray.Parse(valuePath.ToString());

                        default:
                            throw new InvalidOperationException("Unsupported JTokenType: " + jTokenType.ToString() + ".");
                    }
                }
                catch (JsonReaderException ex)
                {
                    throw ScimPathErrors.InvalidValueExceptionParseValue(ex, valuePath);
                }
            }
        }

        /// <summary>
        /// Determine an applicable JToken comparer if defined in the Model definition.
        /// Only when the Path is a multivalue will this applied to compare array target with array update items for Remove/Set operations.
        /// </summary>
        /// <param name="elementComparerType"></param>
        /// <returns></returns>
        internal IEqualityComparer<JToken> GetJTokenEqualityComparer(Type elementComparerType)
        {
            elementComparerType = elementComparerType ?? typeof(JTokenEqualityComparer);

            // An unregistered comparer type gives null, which makes the caller fail when it
            // compares.
            _equalityComparers.Value.TryGetValue(elementComparerType, out var comparer);
            return comparer;
        }

        internal bool DeepEqualsJToken(JToken jToken1, JToken jToken2)
        {
            // Comparisons work on clones, because canonicalizing removes null properties and must
            // not change the live tokens.
            var cloneJToken1 = jToken1?.DeepClone();
            var cloneJToken2 = jToken2?.DeepClone();

            CanonicalizeJObject(cloneJToken1);
            CanonicalizeJObject(cloneJToken2);

            return JToken.DeepEquals(cloneJToken1, cloneJToken2);
        }

        internal void CanonicalizeJObject(JToken complexAttribute)
        {
            if (complexAttribute is not null && complexAttribute.Type == JTokenType.Object)
            {
                // Names are copied to a list first because nulls are removed while looping.
                var propertyNames = complexAttribute.Children<JProperty>().Select(x => x.Name).ToList();
                propertyNames.ForEach(propertyName =>
                {
                    CanonicalizeJObjectInternal(complexAttribute, propertyName);
                });
            }
        }

        internal void CanonicalizeJObjectInternal(JToken complexAttribute, string propertyName)
        {
            if (complexAttribute[propertyName].IsNull())
            {
                // remove null properties
                complexAttribute[propertyName].Parent.Remove();
            }
            else if (complexAttribute[propertyName].Type == JTokenType.Object)
            {
                // This will order compare complex types in arrays
                CanonicalizeJObject(complexAttribute[propertyName]);
            }
        }

        internal JToken CreateUpdateValue(ScimPathTargetAttributeType targetAttributeType, IAttributeMetadata currentAttributeMetadata)
        {
            // value can be either a uri, scheme identifier, or null
            var updateValueObject = _operation.Value;
            switch (targetAttributeType)
            {
                // single attr prop value, single value, example: an empty update is needed, so custom create null, then to single attr property
                case ScimPathTargetAttributeType.SingleValueAttribute:
                    if (updateValueObject == null)
                    {
                        // A null single value becomes the type's CLR default, or JSON null for
                        // reference types, so a "set to nothing" goes through the same required
                        // checks.
                        updateValueObject = currentAttributeMetadata.Type.GetDefault() ?? JValue.CreateNull();
                    }

                    return new JProperty(currentAttributeMetadata.CanonicalizedPath, JToken.FromObject(updateValueObject, _jsonSerializer.Value));

                case ScimPathTargetAttributeType.ComplexValueAttribute:
                    if (updateValueObject == null)
                    {
                        return JToken.FromObject(JValue.CreateNull(), _jsonSerializer.Value);
                    }

                    // otherwise we need to convert updateValueObject promote
                    var updateValueToken = ParseValuePath(updateValueObject, JTokenType.Object);
                    // Display-only sub-attributes are removed before any check, so sending them is
                    // neither an error nor stored.
                    ExcludeDisplayOnlyAttributes(updateValueToken, currentAttributeMetadata);
                    return updateValueToken;

                case ScimPathTargetAttributeType.MultiValueAttribute:
                    if (updateValueObject == null)
                    {
                        return JToken.FromObject(JValue.CreateNull(), _jsonSerializer.Value);
                    }

                    // otherwise we need to convert updateValueObject promote
                    var updateValueTokens = ParseValuePath(updateValueObject, JTokenType.Array);
                    var updateValueArray = new JArray();
                    // Only object items are kept; scalar entries in the array are dropped without
                    // a notice.
                    foreach (JObject updateValueChild in updateValueTokens.Children<JObject>())
                    {
                        ExcludeDisplayOnlyAttributes(updateValueChild, currentAttributeMetadata);
                        updateValueArray.Add(updateValueChild);
                    }

                    return updateValueArray;

                default:
                    throw new InvalidOperationException($"Unsupported TargetAttributeType : {targetAttributeType}.");
            }
        }

        internal void ExcludeDisplayOnlyAttributes(JToken updateValue, IAttributeMetadata attributeMetadata)
        {
            var displayProperties = new List<JToken>();

            // if this is a property, then its object value needs to be processed
            if (updateValue.Type == JTokenType.Property)
            {
                // Values are JObject
                foreach (JObject value in updateValue.Children<JObject>())
                {
                    ExcludeDisplayOnlyAttributes(value, attributeMetadata);
                }
            }

            if (updateValue.Type == JTokenType.Object)
            {
                foreach (var propertyValue in updateValue.Children<JProperty>())
                {
                    // Properties unknown to the metadata are kept here; later validation rejects
                    // them.
                    var propertyAttributeMetadata = attributeMetadata.SubAttributeInfo.FirstOrDefault(x => x.CanonicalizedPath.ToLower() == propertyValue.Name.ToLower());

                    if (propertyAttributeMetadata != null)
                    {
                        if (propertyAttributeMetadata.Mutability == PropertyMutability.DisplayOnly)
                        {
                            displayProperties.Add(propertyValue);
                        }

                        ExcludeDisplayOnlyAttributes(propertyValue, new AttributeMetadata(propertyAttributeMetadata));
                    }
                }

                // Removal waits until the loop ends, because changing the children while iterating
                // them would throw.
                displayProperties.ForEach(x => x.Remove());
            }
        }
    }
}

/*
 * Builds a tree of HashItem nodes for a definition that holds states. It walks states, events,
 * handlers, their conditions and actions, action mappings with any parsed source mappings, and
 * nested expressions. Each node's hash is the SHA-256 hex of a pre-hash string made from its own
 * scalar property values, with child pre-hashes appended only when pre-hashing is enabled. The
 * whole tree is built once in the constructor; afterwards FindHash and FindGuid look nodes up by
 * Guid or by parent and own hash, and MapToJson serialises the tree. FindGuid keeps a set of
 * already matched nodes, so repeated calls hand out matches in creation order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Framework;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Design.Merging.Hashing
{
    public class DefinitionMap
    {
        /// <summary>
        /// Joins "Name:value" pairs inside a pre-hash and also precedes each "Child[i]:" segment.
        /// </summary>
        private const string SEPARATOR = "|";
        private HashItem _root;
        private readonly IBaseNamedObject _item;
        private readonly bool _enablePreHash;

        /// <summary>
        /// Property types whose values are written into a pre-hash; enums are accepted too, and
        /// properties of any other type are left out.
        /// </summary>
        private readonly List<Type> _hashPropertyTypes = new List<Type>
        {
            typeof(string),
            typeof(int),
            typeof(bool),
            typeof(DateTime),
            typeof(decimal),
            typeof(double),
            typeof(float),
            typeof(long),
            typeof(short)
        };

        /// <summary>
        /// Any type assignable to Expression gets a "Type:" prefix in its pre-hash and is recorded
        /// as "Expression" in HashItem.Type.
        /// </summary>
        private readonly Type _expressionType = typeof(Expression);

        /// <summary>
        /// Hash by item Guid; when the same Guid occurs more than once, the node generated last
        /// wins.
        /// </summary>
        private readonly IDictionary<Guid, string> _hashes = new Dictionary<Guid, string>();

        /// <summary>
        /// Every node in creation order, parents before their children, which is the order FindGuid
        /// searches.
        /// </summary>
        private readonly List<HashItem> _hashItems = new List<HashItem>();

        /// <summary>
        /// Nodes already returned by FindGuid, skipped by later calls that pass matchOnce as true.
        /// </summary>
        private readonly HashSet<HashItem> _matchedHashItems = new HashSet<HashItem>();

        /// <summary>
        /// The item must also be a PersistableObject and an IStateContainer, or Generate throws
        /// InvalidCastException while the constructor runs.
        /// </summary>
        public DefinitionMap(IBaseNamedObject item, bool enablePreHash = false)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            _item = item;
            _enablePreHash = enablePreHash;

            Generate();
        }

        public string FindHash(Guid guid)
        {
            // Returns null for an unknown Guid, because TryGetValue overwrites this empty-string
            // initial value with the default.
            string hash = string.Empty;
            _hashes.TryGetValue(guid, out hash);
            return hash;
        }

        /// <summary>
        /// Returns the Guid of the first node, in creation order, whose parent hash and own hash
        /// equal the arguments ordinally, or Guid.Empty when none does. Pass null as parentHash to
        /// match the root, whose Parent is null. With matchOnce, two identical siblings come back
        /// one per call: the first call yields the earlier one, the second the later one, and a
        /// third yields Guid.Empty.
        /// </summary>
        public Guid FindGuid(string parentHash, string itemHash, bool matchOnce = true)
        {
            var hashItem = _hashItems.FirstOrDefault(x =>
            {
                if (matchOnce && _matchedHashItems.Contains(x))
                {
                    return false;
                }

                if (!string.Equals(x.Parent?.Hash, parentHash, StringComparison.Ordinal))
                {
                    return false;
                }

                return string.Equals(x.Hash, itemHash, StringComparison.Ordinal);
            });

            if (hashItem != null)
            {
                // Recorded even when matchOnce is false, so a later matchOnce call skips this
                // node.
                _matchedHashItems.Add(hashItem);
                return hashItem.Guid;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// When pre-hashing is off, PreHash is excluded by name; property names are camelCased by
        /// CustomPropertiesResolver.
        /// </summary>
        public string MapToJson()
        {
            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ContractResolver = _enablePreHash ? new CustomPropertiesResolver() : new CustomPropertiesResolver(nameof(HashItem.PreHash))
            };

            return JsonConvert.SerializeObject(_root, settings);
        }

        /// <summary>
        /// Lists the item's own readable public instance properties, not inherited ones, sorted by
        /// name, as "Name:value" pairs joined by SEPARATOR. It skips null or empty values, values
        /// that GuidHelper.TryParse accepts, properties of unlisted types and names that
        /// excludeProperty rejects. For Name "A", Enabled true and a Guid-valued Id this yields
        /// "Enabled:True|Name:A".
        /// </summary>
        private string CreatePreHash(object item, Func<string, bool> excludeProperty = null)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var itemType = item.GetType();

            var properties = itemType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public)
                .Where(x => x.CanRead)
                .OrderBy(x => x.Name)
                .ToList();

            var builder = new StringBuilder();

            if (_expressionType.IsAssignableFrom(itemType))
            {
                builder.Append("Type");
                builder.Append(':');
                builder.Append(itemType.Name);
                builder.Append(SEPARATOR);
            }

            foreach (var property in properties)
            {
                if (excludeProperty != null && excludeProperty(property.Name))
                {
                    continue;
                }

                var propertyType = property.PropertyType;
                string value = null;

                // A property declared as object is judged by the runtime type of its value, and
                // that value is taken here without the Guid check applied below.
                if (property.PropertyType == typeof(object))
                {
                    var instance = property.GetValue(item, null);
                    if (instance != null)
                    {
                        propertyType = instance.GetType();
                        if (propertyType.IsEnum || _hashPropertyTypes.Contains(propertyType))
                        {
                            value = instance.ToString();
                        }
                    }
                }

                // Reached for declared enum or listed types, and for object properties whose value
                // was null or of another type; in those object cases propertyType is not accepted
                // and nothing is written.
                if (value == null)
                {
                    if (propertyType.IsEnum || _hashPropertyTypes.Contains(propertyType))
                    {
                        var propertyValue = property.GetValue(item, null)?.ToString();
                        Guid guid;
                        if (!GuidHelper.TryParse(propertyValue, out guid))
                        {
                            value = propertyValue;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(value))
                {
                    builder.Append(property.Name);
                    builder.Append(':');
                    builder.Append(value);
                    builder.Append(SEPARATOR);
                }
            }

            // Drops the trailing separator left after the last pair.
            if (builder.Length > 0)
            {
                builder.Remove(builder.Length - 1, 1);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Lowercase hexadecimal SHA-256 of the UTF-8 bytes, always 64 characters.
        /// </summary>
        private string Hash(string value)
        {
            using (var hash = SHA256.Create())
            {
                var hashBytes = hash.ComputeHash(Encoding.UTF8.GetBytes(value));
                var hashChars = hashBytes.Select(x => x.ToString("x2")).ToArray();
                return string.Join(null, hashChars);
            }
        }

        private HashItem CreateHashItem(HashItem parent, PersistableObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Takes any hash already stored for this Guid; for a new Guid TryGetValue leaves null,
            // and GenerateHashItem overwrites Hash afterwards.
            string hash = string.Empty;
            _hashes.TryGetValue(item.Guid, out hash);

            var type = item.GetType();
            if (_expressionType.IsAssignableFrom(type))
            {
                type = _expressionType;
            }

            var hashItem = new HashItem
            {
                Parent = parent,
                Type = type.Name,
                Guid = item.Guid,
                Hash = hash
            };

            // Added before the children are generated, which keeps parents ahead of their children
            // in _hashItems.
            _hashItems.Add(hashItem);

            if (parent != null)
            {
                if (parent.Children == null)
                {
                    parent.Children = new List<HashItem>();
                }

                // The child is in parent.Children before its pre-hash is appended, so
                // AppendPreHash can read its index there.
                parent.Children.Add(hashItem);
            }

            return hashItem;
        }

        /// <summary>
        /// Appends a child's pre-hash as "|Child[i]:pre-hash", where i is its position in the
        /// parent's Children across all containers. Returns without appending when the child has no
        /// PreHash, which GenerateHashItem records only when _enablePreHash is set.
        /// </summary>
        private void AppendPreHash(StringBuilder preHashes, HashItem item)
        {
            if (preHashes == null)
            {
                throw new ArgumentNullException(nameof(preHashes));
            }

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrEmpty(item.PreHash))
            {
                return;
            }

            // Null when the item has no parent, and null > -1 is false, so such an item is
            // appended without a prefix.
            int? childIndex = item.Parent?.Children?.IndexOf(item);
            if (childIndex > -1)
            {
                preHashes.Append(SEPARATOR);
                preHashes.Append("Child[");
                preHashes.Append(childIndex);
                preHashes.Append("]:");
                preHashes.Append(item.PreHash);
            }
            else
            {
                preHashes.Append(item.PreHash);
            }
        }

        private HashItem GenerateHashItem(HashItem parent, PersistableObject item, IChildContainer childContainer, Func<string, bool> excludeProperty = null)
        {
            if (childContainer == null)
            {
                throw new ArgumentNullException(nameof(childContainer));
            }

            return GenerateHashItem(parent, item, new[] { childContainer }, excludeProperty);
        }

        /// <summary>
        /// Creates the node and builds its own pre-hash, then generates each container's children
        /// in order and appends theirs, hashes the result and stores it on the node and in _hashes.
        /// For a Handler with two conditions and one action, the action is appended as Child[2].
        /// </summary>
        private HashItem GenerateHashItem(HashItem parent, PersistableObject item, IEnumerable<IChildContainer> childContainers, Func<string, bool> excludeProperty = null)
        {
            var hashItem = CreateHashItem(parent, item);

            var preHashes = new StringBuilder(CreatePreHash(item, excludeProperty));

            if (childContainers != null)
            {
                foreach (var childContainer in childContainers)
                {
                    // Enumerating here is what creates the child nodes, recursively, through the
                    // container's generator.
                    foreach (var child in childContainer.GenerateChildren(hashItem))
                    {
                        AppendPreHash(preHashes, child);
                    }
                }
            }

            string preHash = preHashes.ToString();

            string hash = Hash(preHash);

            // PreHash is only kept on nodes when pre-hashing is enabled.
            if (_enablePreHash)
            {
                hashItem.PreHash = preHash;
            }

            hashItem.Hash = hash;
            _hashes[item.Guid] = hash;

            return hashItem;
        }

        /// <summary>
        /// Entry point for the root; the item's States become its children.
        /// </summary>
        private void Generate()
        {
            var item = _item;

            _root = GenerateHashItem(null, (PersistableObject)item, new ChildContainer<State>(((IStateContainer)item).States.Cast<State>(), Generate));
        }

        private HashItem Generate(HashItem parent, State item)
        {
            return GenerateHashItem(parent, item, new ChildContainer<Event>(item.Events.Cast<Event>(), Generate));
        }

        private HashItem Generate(HashItem parent, Event item)
        {
            return GenerateHashItem(parent, item, new ChildContainer<Handler>(item.Handlers.Cast<Handler>(), Generate));
        }

        /// <summary>
        /// Conditions are generated before actions, so action indices follow the condition indices.
        /// </summary>
        private HashItem Generate(HashItem parent, Handler item)
        {
            return GenerateHashItem(
                parent,
                item,
                new IChildContainer[]
                {
                    new ChildContainer<Condition>(item.Conditions.Cast<Condition>(), Generate),
                    new ChildContainer<Action>(item.Actions.Cast<Action>(), Generate),
                });
        }

        private HashItem Generate(HashItem parent, Condition item)
        {
            return GenerateHashItem(parent, item, new ChildContainer<Expression>(item.Expressions.Cast<Expression>(), Generate));
        }

        private HashItem Generate(HashItem parent, Action item)
        {
            // Parameters come before results in the combined mapping list, which itself follows
            // the action's nested handlers.
            var mappings = item.Parameters.Cast<Mapping>().ToList();
            mappings.AddRange(item.Results.Cast<Mapping>());

            return GenerateHashItem(
                parent,
                item,
                new IChildContainer[]
                {
                    new ChildContainer<Handler>(item.Handlers.Cast<Handler>(), Generate),
                    new ChildContainer<Mapping>(mappings, Generate)
                });
        }

        private HashItem Generate(HashItem parent, Mapping item)
        {
            List<SourceMapping> sourceMappings;
            // Only activity-result mappings with a source value are expanded; the XML is parsed
            // into SourceMapping children.
            if (item.SourceType == MappingSourceType.ActivityResult && !string.IsNullOrEmpty(item.SourceValue))
            {
                var sourceMapping = new SourceMappingCollection(item);
                sourceMapping.FromXml(item.SourceValue);
                sourceMappings = sourceMapping.Cast<SourceMapping>().ToList();
            }
            else
            {
                sourceMappings = new List<SourceMapping>();
            }

            // When at least one source mapping was parsed, the raw SourceValue is left out of the
            // mapping's own pre-hash, since the children are parsed from it; otherwise the value
            // is hashed directly.
            Func<string, bool> excludeProperty = property =>
            {
                return string.Equals(property, nameof(Mapping.SourceValue)) && sourceMappings?.Count > 0;
            };

            return GenerateHashItem(
                parent,
                item,
                new ChildContainer<SourceMapping>(sourceMappings, Generate),
                excludeProperty);
        }

        /// <summary>
        /// Source mappings are leaves; the empty container list gives them no children.
        /// </summary>
        private HashItem Generate(HashItem parent, SourceMapping item)
        {
            return GenerateHashItem(
                parent,
                item,
                new IChildContainer[] { });
        }

        /// <summary>
        /// Children are an operator's operands, a function's parameters or a value expression's
        /// items; other expressions have none.
        /// </summary>
        private HashItem Generate(HashItem parent, Expression item)
        {
            var childExpressions = new List<Expression>();

            var operatorExpression = item as OperatorExpression;
            if (operatorExpression != null)
            {
                childExpressions.AddRange(operatorExpression.Operands);
            }
            else
            {
                var functionExpression = item as FunctionExpression;
                if (functionExpression != null)
                {
                    childExpressions.AddRange(functionExpression.Parameters);
                }
                else if (!(item is PropertyExpression))
                {
                    var valueExpression = item as ValueExpression;
                    if (valueExpression != null)
                    {
                        childExpressions.AddRange(valueExpression.Items);
                    }
                }
            }

            return GenerateHashItem(parent, item, new ChildContainer<Expression>(childExpressions, Generate));
        }
    }

    public interface IChildContainer
    {
        IEnumerable<HashItem> GenerateChildren(HashItem parent);
    }

    /// <summary>
    /// Pairs a child collection with the Generate overload that builds each child's node under a
    /// given parent.
    /// </summary>
    public class ChildContainer<TChild> : IChildContainer where TChild : PersistableObject
    {
        private readonly IEnumerable<TChild> _children;
        private readonly Func<HashItem, TChild, HashItem> _generate;

        public ChildContainer(IEnumerable<TChild> children, Func<HashItem, TChild, HashItem> generate)
        {
            if (children == null)
            {
                throw new ArgumentNullException(nameof(children));
            }

            if (generate == null)
            {
                throw new ArgumentNullException(nameof(generate));
            }

            _children = children;
            _generate = generate;
        }

        /// <summary>
        /// Deferred: nodes are created only when the result is enumerated, and each enumeration
        /// creates them again.
        /// </summary>
        public IEnumerable<HashItem> GenerateChildren(HashItem parent)
        {
            return _children.Select(x => _generate(parent, x));
        }
    }

    public class HashItem
    {
        /// <summary>
        /// Ignored because it points back up the tree and would form a reference loop in the JSON.
        /// </summary>
        [JsonIgnore]
        public HashItem Parent { get; set; }

        /// <summary>
        /// Runtime type name, or "Expression" for any expression type.
        /// </summary>
        public string Type { get; set; }

        public Guid Guid { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PreHash { get; set; }

        public string Hash { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<HashItem> Children { get; set; }
    }

    public class CustomPropertiesResolver : DefaultContractResolver
    {
        private readonly HashSet<string> _ignoreProps;

        /// <summary>
        /// Names are camelCased even where a JsonProperty attribute sets them; propNamesToIgnore
        /// lists CLR member names.
        /// </summary>
        public CustomPropertiesResolver(params string[] propNamesToIgnore)
        {
            NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = true, OverrideSpecifiedNames = true };
            _ignoreProps = new HashSet<string>(propNamesToIgnore);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Compared against the CLR member name, not the camelCased JSON name.
            if (_ignoreProps.Contains(member.Name))
            {
                property.ShouldSerialize = _ => false;
            }

            return property;
        }
    }
}

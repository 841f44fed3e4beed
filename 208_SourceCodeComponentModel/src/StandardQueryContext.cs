/*
 * Answers item queries for a fixed set of built-in data types, each held as an abstract, system
 * ComplexType in one component namespace. The static constructor builds the lookup dictionary and
 * a set of the same instances once per process, and the single Default instance serves every
 * query. GetItem looks up an exact name, and FindItems matches wildcard patterns against namespace
 * and name. Both return the cached ComplexType objects for TypeRef items and an empty result for
 * any other item type. Enumerating the context instead yields CreateClone results built from the
 * set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SourceCode.ComponentModel.Services;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.ComponentModel
{
    public sealed class StandardQueryContext : IQueryContext, IEnumerable<ComplexType>
    {
        /// <summary>
        /// Namespace shared by every built-in type; queries outside it get empty results.
        /// </summary>
        private const string ComponentNamespace = "urn:SourceCode/ComponentModel";

        /// <summary>
        /// The private constructor prevents other instances. This initializer runs before the
        /// static constructor body, which works because the constructor touches no cache.
        /// </summary>
        public static readonly StandardQueryContext Default = new StandardQueryContext();

        #region static

        /// <summary>
        /// Keys are (name, namespace) pairs compared case-insensitively with the current culture,
        /// so "int32" finds the Int32 entry.
        /// </summary>
        static StandardQueryContext()
        {
            _builtInCache = new Dictionary<Tuple<string, string>, ComplexType>(StringTupleComparer.CurrentCultureIgnoreCase);
            _builtInTypeRefCache = new HashSet<ComplexType>();

            // Dictionary.Add throws on a duplicate key, so adding a type whose name is already
            // present makes the whole type fail to initialize.
            _builtInCache.Add(Tuple.Create(DataType.Binary.ToString(), ComponentNamespace), new ComplexType(DataType.Binary.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeBinary });
            _builtInCache.Add(Tuple.Create(DataType.Boolean.ToString(), ComponentNamespace), new ComplexType(DataType.Boolean.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeBoolean });
            _builtInCache.Add(Tuple.Create(DataType.Byte.ToString(), ComponentNamespace), new ComplexType(DataType.Byte.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeByte });
            _builtInCache.Add(Tuple.Create(DataType.Char.ToString(), ComponentNamespace), new ComplexType(DataType.Char.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeChar });
            _builtInCache.Add(Tuple.Create(DataType.DateTime.ToString(), ComponentNamespace), new ComplexType(DataType.DateTime.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeDateTime });
            _builtInCache.Add(Tuple.Create(DataType.Decimal.ToString(), ComponentNamespace), new ComplexType(DataType.Decimal.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeDecimal });
            _builtInCache.Add(Tuple.Create(DataType.Double.ToString(), ComponentNamespace), new ComplexType(DataType.Double.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeDouble });
            _builtInCache.Add(Tuple.Create(DataType.GUID.ToString(), ComponentNamespace), new ComplexType(DataType.GUID.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeGuid });
            _builtInCache.Add(Tuple.Create(DataType.Int16.ToString(), ComponentNamespace), new ComplexType(DataType.Int16.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeInt16 });
            _builtInCache.Add(Tuple.Create(DataType.Int32.ToString(), ComponentNamespace), new ComplexType(DataType.Int32.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeInt32 });
            _builtInCache.Add(Tuple.Create(DataType.Int64.ToString(), ComponentNamespace), new ComplexType(DataType.Int64.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeInt64 });
            _builtInCache.Add(Tuple.Create(DataType.Object.ToString(), ComponentNamespace), new ComplexType(DataType.Object.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeObject });
            _builtInCache.Add(Tuple.Create(DataType.SByte.ToString(), ComponentNamespace), new ComplexType(DataType.SByte.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeSByte });
            _builtInCache.Add(Tuple.Create(DataType.Single.ToString(), ComponentNamespace), new ComplexType(DataType.Single.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeSingle });
            _builtInCache.Add(Tuple.Create(DataType.String.ToString(), ComponentNamespace), new ComplexType(DataType.String.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeString });
            _builtInCache.Add(Tuple.Create(DataType.UInt16.ToString(), ComponentNamespace), new ComplexType(DataType.UInt16.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeUint16 });
            _builtInCache.Add(Tuple.Create(DataType.UInt32.ToString(), ComponentNamespace), new ComplexType(DataType.UInt32.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeUint32 });
            _builtInCache.Add(Tuple.Create(DataType.UInt64.ToString(), ComponentNamespace), new ComplexType(DataType.UInt64.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeUint64 });
            _builtInCache.Add(Tuple.Create(DataType.Url.ToString(), ComponentNamespace), new ComplexType(DataType.Url.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeUrl });
            _builtInCache.Add(Tuple.Create(DataType.XML.ToString(), ComponentNamespace), new ComplexType(DataType.XML.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeXml });
            _builtInCache.Add(Tuple.Create(DataType.Date.ToString(), ComponentNamespace), new ComplexType(DataType.Date.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeDate });
            _builtInCache.Add(Tuple.Create(DataType.Time.ToString(), ComponentNamespace), new ComplexType(DataType.Time.ToString(), ComponentNamespace) { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.System, DisplayName = Resources.DataTypeTime });
            
            // The set holds the same instances as the dictionary values and is used only for
            // enumeration.
            foreach (var item in _builtInCache)
                _builtInTypeRefCache.Add(item.Value);
        }

        #endregion

        #region Members

        /// <summary>
        /// Filled once in the static constructor and only read afterwards.
        /// </summary>
        private static Dictionary<Tuple<String, String>, ComplexType> _builtInCache;
        private static HashSet<ComplexType> _builtInTypeRefCache;

        private StandardQueryContext()
        {

        }

        #endregion

        #region IQueryContext Members

        /// <summary>
        /// Throws ArgumentException when options.Item is null, and yields an empty result for any
        /// item that is not a TypeRef.
        /// </summary>
        public GetItemResult GetItem(GetItemOptions options)
        {
            if(options.Item == null)
                throw new ArgumentException(Resources.ErrorOptionItemCannotBeNull);

            if (options.Item.ItemType == ItemTypes.TypeReference)
            {
                var itemRef = (options.Item as TypeRef);
                // string.Equals here is ordinal and case-sensitive, while the dictionary lookup
                // below ignores case.
                if (itemRef != null && itemRef.Namespace.Equals(ComponentNamespace))
                {
                    ComplexType typeRef = null;

                    // When the name is not found, typeRef stays null and the result is built with
                    // null.
                    _builtInCache.TryGetValue(Tuple.Create(options.Item.Name, options.Item.Namespace), out typeRef);

                    // Hands out the cached instance itself, not a clone.
                    return new GetItemResult(typeRef);
                }
            }

            return new GetItemResult();
        }

        public FindItemsResult FindItems(QueryItemOptions options)
        {
            if (options.Item == null)
                throw new ArgumentException(Resources.ErrorOptionItemCannotBeNull);

            // Only type references are searched; any other item type gets an empty
            // FindItemsResult.
            if (options.Item.ItemType == ItemTypes.TypeReference)
            {
                var itemRef = (options.Item as TypeRef);
                
                var Items = new List<TypedItemRefBase>();
                // The namespace is treated as a wildcard pattern and tested against the single
                // built-in namespace.
                var typeRefNs = SourceCode.Text.RegularExpressions.Wildcard.Create(itemRef.Namespace);

                if (itemRef != null && typeRefNs.IsMatch(ComponentNamespace))
                {
                    // The name pattern is tested only against the name part (Item1) of each key.
                    // Results come in the dictionary's enumeration order.
                    var typeRefName = Wildcard.Create(itemRef.Name);
                    var typerefs = from x in _builtInCache
                                   where typeRefName.IsMatch(x.Key.Item1)
                                   select x;

                    foreach (var tr in typerefs)
                        Items.Add(tr.Value);

                    // The list holds the cached instances and may be empty when no name matches.
                    return new FindItemsResult(Items);
                }
            }

            return new FindItemsResult();
        }
        #endregion

        #region IEnumerable<ComplexType> Members

        /// <summary>
        /// Runs CreateClone&lt;ComplexType&gt;() on each set entry every time the context is
        /// enumerated. The order follows the HashSet and is not guaranteed.
        /// </summary>
        public IEnumerator<ComplexType> GetEnumerator()
        {
            return _builtInTypeRefCache.Select(x => x.CreateClone<ComplexType>()).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}

/*
 * Caches types, properties, methods and variables, plus lightweight references to them, keyed by
 * case-insensitive name and namespace. GetItem and FindItems are answered from these dictionaries
 * first and can then be forwarded to a wrapped IQueryContext. Items enter through the Add
 * overloads, which fan a ComplexType out into its members, and through the references that
 * FindItems returns. GetItem results fetched from the wrapped context are cached when
 * CacheOptions.EnableCaching is set, and misses are remembered in a negative set so repeat lookups
 * stop early. Abstract or System types added as a collection are kept apart as base types, and
 * ExpireAll and ExpireItem leave those in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel.Services;
using SourceCode.Text.RegularExpressions;
using SourceCode.ComponentModel.Internal;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Represents a cached query context.
    /// </summary>
    /// 
    /// <remarks>
    /// To ensure the cache of Types is up-to-date before calls to <see cref="GetItem(GetItemOptions)"/>
    /// and <see cref="FindItems(QueryItemOptions)"/> are made, an owner of the object should ensure that <see cref="ExpireItem(ITypedItem)"/> or <see cref="ExpireAll"/> is
    /// called first.
    /// </remarks>
    public sealed class CachedQueryContext : IQueryContext, IEnumerable<ComplexType>, IDisposable, ISupportCacheExpiry
    {

        #region Private Members
        /// <summary>
        /// Wrapped context consulted when a lookup misses and Options includes
        /// SearchExternalContext; it stays null when the two-argument constructor is used.
        /// </summary>
        private IQueryContext _context;

        /// <summary>
        /// Full objects keyed by (Name, Namespace) compared with current-culture ignore-case, so
        /// keys that differ only in letter case collide; the type cache stores each type together
        /// with the option flags it was cached with.
        /// </summary>
        private Dictionary<Tuple<string, string>, CacheComplexType> _typeCache = new Dictionary<Tuple<string, string>, CacheComplexType>(StringTupleComparer.CurrentCultureIgnoreCase);
        private Dictionary<Tuple<string, string>, Property> _propertyCache = new Dictionary<Tuple<string, string>, Property>(StringTupleComparer.CurrentCultureIgnoreCase);
        private Dictionary<Tuple<string, string>, Method> _methodCache = new Dictionary<Tuple<string, string>, Method>(StringTupleComparer.CurrentCultureIgnoreCase);
        private Dictionary<Tuple<string, string>, Variable> _variableCache = new Dictionary<Tuple<string, string>, Variable>(StringTupleComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Reference objects per item kind, fed both by the Add overloads and by FindItems results;
        /// the Find helpers answer exact-name queries from these dictionaries rather than from the
        /// full-object caches.
        /// </summary>
        private Dictionary<Tuple<string, string>, TypeRef> _typeRefExistsCache = new Dictionary<Tuple<string, string>, TypeRef>(StringTupleComparer.CurrentCultureIgnoreCase);
        private Dictionary<Tuple<string, string>, PropertyRef> _propRefExistsCache = new Dictionary<Tuple<string, string>, PropertyRef>(StringTupleComparer.CurrentCultureIgnoreCase);
        private Dictionary<Tuple<string, string>, MethodRef> _metRefExistsCache = new Dictionary<Tuple<string, string>, MethodRef>(StringTupleComparer.CurrentCultureIgnoreCase);
        private Dictionary<Tuple<string, string>, VariableRef> _varRefExistsCache = new Dictionary<Tuple<string, string>, VariableRef>(StringTupleComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Keys known to be missing: GetItemInternal adds one after a failed lookup,
        /// GetItemInternal and FindItems return empty on a hit, and the Add paths and reference
        /// recorders remove it so the item becomes findable again.
        /// </summary>
        private HashSet<Tuple<string, string>> _nullCache = new HashSet<Tuple<string, string>>(StringTupleComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Abstract or System types gathered by Add(IEnumerable&lt;ComplexType&gt;,
        /// GetOptionFlags); FindTypeRef and GetComplexType check them first, and they are the only
        /// source for enumeration and GetBaseTypes.
        /// </summary>
        private HashSet<ComplexType> _baseTypes = new HashSet<ComplexType>();
        /// <summary>
        /// Keys of GetItem calls currently in progress, compared ordinal ignore-case; a second
        /// request for the same key while one is running returns an empty result instead of
        /// recursing.
        /// </summary>
        private HashSet<Tuple<string, string>> _getRecursionList = new HashSet<Tuple<string, string>>(StringTupleComparer.OrdinalIgnoreCase);
        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="CachedQueryContext"/> class.
        /// </summary>
        /// 
        /// <param name="name">The name of this cached query context.</param>
        /// <param name="options">The cache options to apply.</param>
        public CachedQueryContext(string name, CacheOptions options)
        {
            // No wrapped context is set by this constructor, so lookups are answered from this
            // instance's caches alone.
            Name = name;
            Options = options;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedQueryContext"/> class.
        /// </summary>
        /// 
        /// <param name="name">The name of this cached query context.</param>
        /// <param name="options">The cache options to apply.</param>
        /// <param name="context">The context to use</param>
        public CachedQueryContext(string name, CacheOptions options, IQueryContext context)
            : this(name, options)
        {
            if (_context == this)
                throw new ArgumentException(Resources.ErrorQueryContextCannotBeTheSameInstance);

            // Once assigned, GetItemInternal and FindItems forward misses here, but only when
            // Options also carries SearchExternalContext.
            _context = context;
        }

        /// <summary>
        /// Gets or sets the options to use for caching.
        /// </summary>
        /// 
        /// <value>
        /// The options to apply.
        /// </value>
        public CacheOptions Options { get; set; }

        /// <summary>
        /// Gets or sets the name for this cached <see cref="IQueryContext"/>.
        /// </summary>
        /// 
        /// <value>
        /// The name of this <see cref="IQueryContext"/> instance.
        /// </value>
        /// 
        /// <remarks>
        /// The name is solely used for identification.
        /// </remarks>
        public string Name { get; set; }

        /// <summary>
        /// Imports the specified collection of items only if they have not already been imported.
        /// </summary>
        /// <param name="items">The collection of items.</param>
        /// <param name="options">The flags to use.</param>
        /// <exception cref="System.ArgumentNullException">items</exception>
        public void Add(IEnumerable<ComplexType> items, GetOptionFlags options)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // The whole batch runs under the _typeCache lock, the same object GetComplexType and
            // FindTypeRef lock while reading that dictionary.
            lock (_typeCache)
            {
                foreach (ComplexType item in items)
                {
                    Add(item, options); //cache the set
                    // Only this batch overload records base types; the single-item Add overloads
                    // never populate _baseTypes.
                    if (item.Flags.Contains(ComplexTypeFlags.Abstract) || item.Flags.Contains(ComplexTypeFlags.System))
                        _baseTypes.Add(item);
                }
            }
        }


        /// <summary>
        /// Imports the items with the default flags.
        /// </summary>
        public void Add(IEnumerable<ComplexType> items)
        {
            // Uses GetOptionFlags.Default for each item, unlike the single-item overload, which
            // passes every individual option.
            Add(items, GetOptionFlags.Default);
        }

        /// <summary>
        /// Adds the specified type.
        /// </summary>
        /// <param name="item">The type.</param>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public void Add(ComplexType item)
        {
            // Requests all ten listed options at once, giving the cached entry the widest flag set
            // any of these public overloads pass in.
            Add(item, GetOptionFlags.Properties | GetOptionFlags.Methods | GetOptionFlags.Definition
                | GetOptionFlags.NestedComplexTypes | GetOptionFlags.NestedProperties | GetOptionFlags.NestedMethods | GetOptionFlags.PropertyReferences | GetOptionFlags.MethodReferences | GetOptionFlags.NestedComplexTypeDep | GetOptionFlags.ComplexTypeReferences);//add everything!
        }
    
        /// <summary>
        /// Adds the specified type.
        /// </summary>
        /// <param name="item">The type.</param>
        /// <param name="flags">The flags to use.</param>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public void Add(ComplexType item, GetOptionFlags flags)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // The same name and namespace pair keys the type cache, the reference cache and the
            // negative set.
            Tuple<string, string> key = Tuple.Create(item.Name, item.Namespace);

            if (_nullCache.Contains(key))
                _nullCache.Remove(key); //since we cache something, remove it from the null cache

            // The first reference stored for a key wins; a later Add of the same type keeps the
            // older reference.
            if (!_typeRefExistsCache.ContainsKey(key)) //add a new reference for faster checking
                _typeRefExistsCache.Add(key, item.GetReference());

            // A type with no ComplexType parent counts as top level; a nested type goes through
            // the nested variant, which also turns on Properties or Methods when NestedProperties
            // or NestedMethods survive normalisation.
            var applyFlags = item.GetParentOfType<ComplexType>() == null ? GetCacheComplexTypeOptions(flags) : GetCacheNestedComplexTypeOptions(flags);

            CacheComplexType cItem = null;

            // A new key is stored as is. An existing entry is replaced only when the new flags are
            // a strict superset of the cached ones: cached Properties replaced by
            // Properties|Methods, while a later Methods alone leaves the entry untouched, so a
            // narrower Add never downgrades it.
            if(!_typeCache.TryGetValue(key, out cItem))
                _typeCache.Add(key, new CacheComplexType(item, applyFlags));
            else if(!cItem.Flags.Equals(applyFlags) && (applyFlags & cItem.Flags) == cItem.Flags)
                _typeCache[key] = new CacheComplexType(item, applyFlags);

            // Each member is added with the caller's raw flags rather than applyFlags, so every
            // member works out its own stored flags.
            foreach (var mItem in item.Members)
                Add(mItem, flags);
        }

        /// <summary>
        /// Example: NestedComplexTypes|NestedProperties passes the base rules unchanged and then
        /// gains Properties, giving NestedComplexTypes|NestedProperties|Properties.
        /// </summary>
        private GetOptionFlags GetCacheNestedComplexTypeOptions(GetOptionFlags flags)
        {
            var applyFlags = GetCacheComplexTypeOptions(flags);
            if ((applyFlags & GetOptionFlags.NestedProperties) == GetOptionFlags.NestedProperties && (applyFlags & GetOptionFlags.Properties) != GetOptionFlags.Properties)
                applyFlags |= GetOptionFlags.Properties;

            if ((applyFlags & GetOptionFlags.NestedMethods) == GetOptionFlags.NestedMethods && (applyFlags & GetOptionFlags.Methods) != GetOptionFlags.Methods)
                applyFlags |= GetOptionFlags.Methods;

            return applyFlags;
        }

        /// <summary>
        /// Normalises requested flags into the form stored in and compared against
        /// CacheComplexType.Flags, so Add and GetComplexType apply the same coverage rules.
        /// </summary>
        private GetOptionFlags GetCacheComplexTypeOptions(GetOptionFlags flags)
        {
            // Taken only when every bit of the References composite is present; the composite is
            // then replaced by the specific reference bits that the other requested options call
            // for.
            if ((flags & GetOptionFlags.References) == GetOptionFlags.References)
            {
                GetOptionFlags applyFlags = flags & ~GetOptionFlags.References;
                applyFlags |= GetOptionFlags.ComplexTypeReferences;

                // This early exit returns the caller's flags untouched, References bits included,
                // rather than applyFlags.
                if ((flags & GetOptionFlags.Members) == GetOptionFlags.Members)
                    return flags; //everything has been requested, exit early

                if ((flags & GetOptionFlags.NestedComplexTypes) == GetOptionFlags.NestedComplexTypes)
                    applyFlags |= GetOptionFlags.NestedComplexTypeDep;

                // PropertyReferences is added for direct Properties, or for NestedProperties when
                // nested types are also requested; MethodReferences below follows the same rule
                // for methods.
                if ((flags & GetOptionFlags.Properties) == GetOptionFlags.Properties || ((flags & GetOptionFlags.NestedComplexTypes) == GetOptionFlags.NestedComplexTypes && (flags & GetOptionFlags.NestedProperties) == GetOptionFlags.NestedProperties))
                    applyFlags |= GetOptionFlags.PropertyReferences;

                if ((flags & GetOptionFlags.Methods) == GetOptionFlags.Methods || ((flags & GetOptionFlags.NestedComplexTypes) == GetOptionFlags.NestedComplexTypes && (flags & GetOptionFlags.NestedMethods) == GetOptionFlags.NestedMethods))
                    applyFlags |= GetOptionFlags.MethodReferences;

                // Nested member options are cleared when NestedComplexTypes is absent, matching
                // what the non-reference branch does.
                if ((applyFlags & GetOptionFlags.NestedProperties) == GetOptionFlags.NestedProperties && (applyFlags & GetOptionFlags.NestedComplexTypes) != GetOptionFlags.NestedComplexTypes)
                    applyFlags &= ~GetOptionFlags.NestedProperties;


                if ((applyFlags & GetOptionFlags.NestedMethods) == GetOptionFlags.NestedMethods && (applyFlags & GetOptionFlags.NestedComplexTypes) != GetOptionFlags.NestedComplexTypes)
                    applyFlags &= ~GetOptionFlags.NestedMethods;
                
                return applyFlags;
            }
            else
            {
                // Example: Properties|NestedProperties without NestedComplexTypes comes out as
                // Properties alone.
                if ((flags & GetOptionFlags.NestedComplexTypes) != GetOptionFlags.NestedComplexTypes)
                {
                    if ((flags & GetOptionFlags.NestedProperties) == GetOptionFlags.NestedProperties)
                        flags &= ~GetOptionFlags.NestedProperties;

                    if ((flags & GetOptionFlags.NestedMethods) == GetOptionFlags.NestedMethods)
                        flags &= ~GetOptionFlags.NestedMethods;
                }
            }

            return flags;
        }

        /// <summary>
        /// Reached only through Add(MemberItemBase, GetOptionFlags); an existing entry for the key
        /// is kept, so re-adding never refreshes a cached method or its reference.
        /// </summary>
        private void Add(Method item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            Tuple<string, string> key = Tuple.Create(item.Name, item.Namespace);

            if (!_methodCache.ContainsKey(key)) //cache the item
                _methodCache.Add(key, item);

            if (!_metRefExistsCache.ContainsKey(key)) //add a reference in the reference cache
                _metRefExistsCache.Add(key, item.GetReference());
        }

        /// <summary>
        /// Same first-wins rule as the method overload, for both the property and its reference.
        /// </summary>
        private void Add(Property item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            Tuple<string, string> key = Tuple.Create(item.Name, item.Namespace);

            if (!_propertyCache.ContainsKey(key)) //cache the item
                _propertyCache.Add(key, item);

            if (!_propRefExistsCache.ContainsKey(key)) //add a reference in the reference cache
                _propRefExistsCache.Add(key, item.GetReference());
        }

        /// <summary>
        /// Same first-wins rule as the method and property overloads, for the variable and its
        /// reference.
        /// </summary>
        private void Add(Variable item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            Tuple<string, string> key = Tuple.Create(item.Name, item.Namespace);

            if (!_variableCache.ContainsKey(key)) //cache the item
                _variableCache.Add(key, item);

            if (!_varRefExistsCache.ContainsKey(key)) //add a reference in the reference cache
                _varRefExistsCache.Add(key, item.GetReference());
        }
    
        /// <summary>
        /// Imports the specified member item.
        /// </summary>
        /// <param name="item">The member.</param>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public void Add(MemberItemBase item)
        {
            // Passes the same ten options as Add(ComplexType), so a ComplexType given here is
            // cached with the same flags.
            Add(item, GetOptionFlags.Properties | GetOptionFlags.Methods | GetOptionFlags.Definition
                | GetOptionFlags.NestedComplexTypes | GetOptionFlags.NestedProperties | GetOptionFlags.NestedMethods
                | GetOptionFlags.PropertyReferences | GetOptionFlags.MethodReferences | GetOptionFlags.NestedComplexTypeDep 
                | GetOptionFlags.ComplexTypeReferences);
        }

        /// <summary>
        /// Dispatches on ItemType; any other item type only clears its negative entry and caches
        /// nothing.
        /// </summary>
        internal void Add(MemberItemBase item, GetOptionFlags flags)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // The _nullCache lock is held for the whole dispatch, including the walk over a type's
            // members.
            lock (_nullCache)
            {
                Tuple<string, string> key = Tuple.Create(item.Name, item.Namespace);
                if (_nullCache.Contains(key))
                    _nullCache.Remove(key); //since we got a value for this, remove it form the null cache

                switch (item.ItemType)
                {
                    case ItemTypes.ComplexType:
                        Add(item as ComplexType, flags);
                        break;
                    case ItemTypes.Property:
                        Add(item as Property);
                        break;
                    case ItemTypes.Method:
                        Add(item as Method);
                        break;
                    case ItemTypes.Variable:
                        Add(item as Variable);
                        break;
                }
            }
        }

        /// <summary>
        /// Determines whether a base type with the name and namespace of the specified item is cached.
        /// </summary>
        /// <param name="baseType">The type to look for.</param>
        /// <returns>
        ///   <c>true</c> if the base type is cached; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsBaseType(ITypedItem baseType)
        {
            // Linear scan over the base types with ordinal ignore-case matching, unlike the
            // current-culture comparer used by the dictionaries.
            return _baseTypes.Where(x => x.Name.Equals(baseType.Name, StringComparison.OrdinalIgnoreCase)
                && x.Namespace.Equals(baseType.Namespace, StringComparison.OrdinalIgnoreCase)).Any();
        }

        /// <summary>
        /// Gets the specified item.
        /// </summary>
        /// <param name="options">The item to get.</param>
        /// <returns>An item if it exists otherwise null.</returns>
        public GetItemResult GetItem(GetItemOptions options)
        {
            // The guard key comes only from the requested item's name and namespace, so two
            // requests that differ only in IncludeFlags count as the same call.
            var key = new Tuple<string, string>(options.Item.Name, options.Item.Namespace);
            if (!_getRecursionList.Add(key))
                return new GetItemResult();

            try
            {
                // Callers receive CreateClone of the result, not the object GetItemInternal
                // produced.
                return GetItemInternal(options).CreateClone();
            }
            finally
            {
                // Always release the key this call added, even when the lookup throws, so later
                // calls for the same item are not silently answered as empty.
                _getRecursionList.Remove(key);
            }
        }

        /// <summary>
        /// Order: negative set, then the local cache for the reference kind, then the wrapped
        /// context, then caching of a hit or recording of a miss.
        /// </summary>
        private GetItemResult GetItemInternal(GetItemOptions options)
        {
            // A recorded miss short-circuits everything, including the wrapped context, until an
            // Add, a FindItems reference or an expiry removes the key.
            if (_nullCache.Contains(new Tuple<string, string>(options.Item.Name, options.Item.Namespace)))
                return new GetItemResult();

            GetItemResult result = null;

            switch (options.Item.ItemType)
            {
                case ItemTypes.TypeReference:
                    {
                        // On a partial hit GetComplexType widens options.IncludeFlags to the union
                        // of cached and requested flags, and the wrapped context below receives
                        // that widened request.
                        if (GetComplexType(options, out result))
                            return result;
                    }
                    break;
                case ItemTypes.PropertyReference:
                    {
                        if (GetProperty(options, out result))
                            return result;
                    }
                    break;
                case ItemTypes.MethodReference:
                    {
                        if (GetMethod(options, out result))
                            return result;
                    }
                    break;
                case ItemTypes.VariableReference:
                    {
                        if (GetVariable(options, out result))
                            return result;
                    }
                    break;
            }

            // Without a wrapped context or without SearchExternalContext, result is still null
            // here and the miss path below runs.
            if (_context != null && (Options & CacheOptions.SearchExternalContext) == CacheOptions.SearchExternalContext)
                result = _context.GetItem(options);

            bool needsCaching = false;
            if (result?.Result != null)
                needsCaching = true;

            // Caching uses options.IncludeFlags, which GetComplexType may already have widened;
            // with EnableCaching off, a hit is returned but not stored.
            if (needsCaching && (Options & CacheOptions.EnableCaching) == CacheOptions.EnableCaching)
                Add(result.Result as MemberItemBase, options.IncludeFlags);

            // Misses are recorded whether or not EnableCaching is set, so a later lookup for the
            // same key returns empty without asking the wrapped context.
            if (!needsCaching)
            {
                _nullCache.Add(new Tuple<string, string>(options.Item.Name, options.Item.Namespace));
                return new GetItemResult();
            }

            return result;
        }

        /// <summary>
        /// Invokes the query.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>The type</returns>
        public FindItemsResult FindItems(QueryItemOptions options)
        {
            // Collects local and external matches; the property, type and method references it
            // ends with are recorded in the reference caches before returning.
            FindItemsResult result = new FindItemsResult();

            var type = options.Item.ItemType;

            // Starts true so that an item type with no local finder skips the early return and
            // goes on to the wrapped context.
            bool hasWildcards = true;

            // Exact-match mode: a negative-set hit returns empty; otherwise the matching finder
            // runs, and only a wildcard-free query with local results avoids the wrapped context.
            if(options.SelectionMode == QueryItemSelectionMode.MatchingCurrentItem)
            {
                lock (_nullCache)
                {
                    Tuple<string, string> key = new Tuple<string, string>(options.Item.Name, options.Item.Namespace);
                    if (_nullCache.Contains(key))
                        return new FindItemsResult();
                }

                switch (type)
                {
                    case ItemTypes.TypeReference:
                        result.Merge(FindTypeRef(options, out hasWildcards));
                        break;
                    case ItemTypes.PropertyReference:
                        result.Merge(FindPropertyRef(options, out hasWildcards));
                        break;
                    case ItemTypes.MethodReference:
                        result.Merge(FindMethodRef(options, out hasWildcards));
                        break;
                    case ItemTypes.VariableReference:
                        result.Merge(FindVariableRef(options, out hasWildcards));
                        break;
                }

                //No wildcards, we found some definitions, return, don't search an external context
                if (!hasWildcards && result.Result.Any())
                    return result;

                // Wildcard queries always reach here, so their result combines whatever the local
                // finder produced with the external matches.
                if (_context != null && (Options & CacheOptions.SearchExternalContext) == CacheOptions.SearchExternalContext)
                    result.Merge(_context.FindItems(options));
            }
            else if (options.SelectionMode == QueryItemSelectionMode.ItemsUsedByCurrentItem)
            {
                // The mode is changed on the caller's options object and not restored, so that
                // instance reads MatchingCurrentItem after this call.
                options.SelectionMode = QueryItemSelectionMode.MatchingCurrentItem;
                foreach (MemberRefBase item in FindItems(options).Result.Cast<MemberRefBase>())
                {
                    // Each match is resolved through GetItem, which may consult the wrapped
                    // context and cache what it returns.
                    var modelItem = GetItem(GetItemOptions.Create(item)).Result;

                    // Returns the distinct TypedItemRefBase references that ReferenceVisitor
                    // collects from the first match that resolves to a model item; if none
                    // resolve, the result stays empty.
                    if (modelItem != null)
                        return new FindItemsResult(ReferenceVisitor.GetReferences(modelItem).OfType<TypedItemRefBase>().Distinct());
                }
            }
            else if (options.SelectionMode == QueryItemSelectionMode.ItemsUsingCurrentItem)
            {
                //Return everything from base contexts here, there is not much we can do
                if (_context != null && (Options & CacheOptions.SearchExternalContext) == CacheOptions.SearchExternalContext)
                    result.Merge(_context.FindItems(options));
            }

            // Records the returned property, type and method references so later exact queries hit
            // locally; variable references are not recorded here.
            foreach (var i in result.Result)
            {
                switch (i.ItemType)
                {
                    case ItemTypes.PropertyReference:
                        AddPropertyRef((PropertyRef)i);
                        break;
                    case ItemTypes.TypeReference:
                        AddTypeRef((TypeRef)i);
                        break;
                    case ItemTypes.MethodReference:
                        AddMethodRef((MethodRef)i);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the first reference for a key and clears any recorded miss, so a later GetItem for
        /// the type runs a lookup again instead of returning empty.
        /// </summary>
        private void AddTypeRef(TypeRef refItem)
        {
            Tuple<string, string> key = new Tuple<string, string>(refItem.Name, refItem.Namespace);

            if (!_typeRefExistsCache.ContainsKey(key))
                _typeRefExistsCache.Add(key, refItem);

            if (_nullCache.Contains(key))
                _nullCache.Remove(key);
        }

        private void AddPropertyRef(PropertyRef refItem)
        {
            Tuple<string, string> key = new Tuple<string, string>(refItem.Name, refItem.Namespace);

            if (!_propRefExistsCache.ContainsKey(key))
                _propRefExistsCache.Add(key, refItem);

            if (_nullCache.Contains(key))
                _nullCache.Remove(key);
        }

        private void AddMethodRef(MethodRef refItem)
        {
            Tuple<string, string> key = new Tuple<string, string>(refItem.Name, refItem.Namespace);

            if (!_metRefExistsCache.ContainsKey(key))
                _metRefExistsCache.Add(key, refItem);

            if (_nullCache.Contains(key))
                _nullCache.Remove(key);
        }

        /// <summary>
        /// Name, namespace and the optional base type become wildcards; a wildcard character in any
        /// of them disables local lookup, so only exact queries are answered from the caches.
        /// </summary>
        private FindItemsResult FindTypeRef(QueryItemOptions options, out bool hasWildcards)
        {
            hasWildcards = false;
            TypeRef item = (TypeRef)options.Item;
            List<TypedItemRefBase> refs = new List<TypedItemRefBase>();

            // Opens a wildcard context with culture-invariant, ignore-case options for the
            // wildcards created and matched inside it.
            using (Wildcard.OpenContext(WildcardOptions.CultureInvariant | WildcardOptions.IgnoreCase))
            {
                var wildName = Wildcard.Create(item.Name);
                var wildNamespace = Wildcard.Create(item.Namespace);

                if (!hasWildcards)
                    hasWildcards |= wildName.HasWildcardCharacters() || wildNamespace.HasWildcardCharacters();

                Wildcard wildBaseName = null, wildBaseNamespace = null;
                if (item.BaseType != null)
                {
                    wildBaseName = Wildcard.Create(item.BaseType.Name);
                    wildBaseNamespace = Wildcard.Create(item.BaseType.Namespace);

                    if (!hasWildcards)
                        hasWildcards |= wildBaseName.HasWildcardCharacters() || wildBaseNamespace.HasWildcardCharacters();
                }

                if (!hasWildcards && item != null)
                {
                    lock (_baseTypes)
                    {
                        // A known base type answers alone with the query item itself, without
                        // checking the requested base type or the other caches.
                        if (ContainsBaseType(item))
                            return new FindItemsResult(new[] { item });
                    }

                    Tuple<string, string> key = new Tuple<string, string>(item.Name, item.Namespace);

                    lock (_typeCache)
                    {
                        // The cached type is accepted when no base type was asked for, when it has
                        // none, or when its base name and namespace match; both this check and the
                        // reference check below can add, so one key may yield two references.
                        if (_typeCache.ContainsKey(key))
                        {
                            var ctype = _typeCache[key].Item;

                            if ((wildBaseName == null || ctype.BaseType == null || wildBaseName.IsMatch(ctype.BaseType.Name)))
                                if ((wildBaseNamespace == null || ctype.BaseType == null || wildBaseNamespace.IsMatch(ctype.BaseType.Namespace)))
                                    refs.Add(ctype.GetReference());
                        }
                    }

                    lock (_typeRefExistsCache)
                    {
                        TypeRef test;
                        if (_typeRefExistsCache.TryGetValue(key, out test))
                        {
                            // The stored reference passes if no base type was requested, if its
                            // base type equals the requested one by case-sensitive string Equals,
                            // or if its base type inherits from it; asking for base B returns a
                            // reference whose base C inherits from B.
                            if (item.BaseType == null ||
                                (test.BaseType != null && test.BaseType.Name.Equals(item.BaseType.Name) && test.BaseType.Namespace.Equals(item.BaseType.Namespace)) ||
                                (test.BaseType != null && ((ITypedItem)test.BaseType).IsInheritedFrom(item.BaseType.Name, item.BaseType.Namespace)))
                                refs.Add(test);
                        }
                    }
                }
            }

            return new FindItemsResult(refs);
        }

        /// <summary>
        /// Same exact-only rule as types, with one exception: a value that is neither missing nor
        /// "*" and has DataType GUID allows lookup even when other parts contain wildcards.
        /// </summary>
        private FindItemsResult FindPropertyRef(QueryItemOptions options, out bool hasWildcards)
        {
            hasWildcards = false;
            PropertyRef item = options.Item as PropertyRef;
            List<TypedItemRefBase> refs = new List<TypedItemRefBase>();

            using (Wildcard.OpenContext(WildcardOptions.CultureInvariant | WildcardOptions.IgnoreCase))
            {
                var wildName = Wildcard.Create(item.Name);
                var wildNamespace = Wildcard.Create(item.Namespace);

                if (!hasWildcards)
                    hasWildcards |= wildName.HasWildcardCharacters() || wildNamespace.HasWildcardCharacters();

                Wildcard wildRetName = null, wildRetNamespace = null;
                if (item.ReturnType != null)
                {
                    wildRetName = Wildcard.Create(item.ReturnType.Name);
                    wildRetNamespace = Wildcard.Create(item.ReturnType.Namespace);

                    if (!hasWildcards)
                        hasWildcards |= wildRetName.HasWildcardCharacters() || wildRetNamespace.HasWildcardCharacters();
                }

                Wildcard wildPrName = null, wildPrNamespace = null;
                Wildcard wildVal = null;
                if (item.Target is ITypedItem)
                {
                    wildPrName = Wildcard.Create(item.Target.Name);
                    wildPrNamespace = Wildcard.Create(((ITypedItem)item.Target).Namespace);

                    if (!hasWildcards)
                        hasWildcards |= wildPrName.HasWildcardCharacters() || wildPrNamespace.HasWildcardCharacters();
                }

                var val = item.Value.GetValueRefFromReference();
                // A missing value or the literal "*" means the value is not compared.
                bool ignoreVal = val == null || val.Value == null || val.Value.IsEqual("*");
                if (!ignoreVal)
                    wildVal = Wildcard.Create(val.Value.ToString());

                // Even in the GUID case the lookup uses the exact key, so wildcard characters in
                // the name are matched literally against the dictionary.
                if (!hasWildcards || (!ignoreVal && val.DataType == DataType.GUID))
                {
                    if (item != null)
                    {
                        lock (_propRefExistsCache)
                        {
                            Tuple<string, string> key = new Tuple<string, string>(item.Name, item.Namespace);
                            if (_propRefExistsCache.ContainsKey(key))
                            {
                                var test = _propRefExistsCache[key];

                                // A requested return type must be present on the stored reference
                                // and match; the target check is skipped when the request has no
                                // typed target or the stored reference has none; a compared value
                                // is matched as a wildcard against the stored value's text.
                                if ((wildRetName == null || test.ReturnType != null && wildRetName.IsMatch(test.ReturnType.Name)) && (wildRetNamespace == null || test.ReturnType != null && wildRetNamespace.IsMatch(test.ReturnType.Namespace)))
                                    if ((wildPrName == null || test.Target == null || wildPrName.IsMatch(test.Target.Name)) && (wildPrNamespace == null || (test.Target == null || (test.Target is ITypedItem && wildPrNamespace.IsMatch(((ITypedItem)(test.Target)).Namespace)))))
                                        if (ignoreVal || (test.Value != null && wildVal.IsMatch(test.GetValueRefFromReference().Value.ToString())))
                                            refs.Add(test);
                            }
                        }
                    }
                }
            }

            return new FindItemsResult(refs);
        }

        /// <summary>
        /// Exact-only like types; besides name, return type and declaring type, the parameter list
        /// must have the same count and pairwise equal parameter types.
        /// </summary>
        private FindItemsResult FindMethodRef(QueryItemOptions options, out bool hasWildcards)
        {
            hasWildcards = false;
            MethodRef item = options.Item as MethodRef;
            List<TypedItemRefBase> refs = new List<TypedItemRefBase>();

            using (Wildcard.OpenContext(WildcardOptions.CultureInvariant | WildcardOptions.IgnoreCase))
            {
                var wildName = Wildcard.Create(item.Name);
                var wildNamespace = Wildcard.Create(item.Namespace);

                if (!hasWildcards)
                    hasWildcards |= wildName.HasWildcardCharacters() || wildNamespace.HasWildcardCharacters();

                Wildcard wildTName = null, wildTNamespace = null;
                Wildcard wildRetName = null, wildRetNamespace = null;

                if (item.ReturnType != null)
                {
                    wildRetName = Wildcard.Create(item.ReturnType.Name);
                    wildRetNamespace = Wildcard.Create(item.ReturnType.Namespace);
                    if (!hasWildcards)
                        hasWildcards |= wildRetName.HasWildcardCharacters() || wildRetNamespace.HasWildcardCharacters();
                }

                if (item.Target is ITypedItem)
                {
                    wildTName = Wildcard.Create(item.Target.Name);
                    wildTNamespace = Wildcard.Create(((ITypedItem)item.Target).Namespace);
                    if (!hasWildcards)
                        hasWildcards |= wildTName.HasWildcardCharacters() || wildTNamespace.HasWildcardCharacters();
                }

                bool hasParams = item.Parameters.Count > 0;

                if (!hasWildcards && item != null)
                {
                    lock (_metRefExistsCache)
                    {
                        Tuple<string, string> key = new Tuple<string, string>(item.Name, item.Namespace);
                        if (_metRefExistsCache.ContainsKey(key))
                        {
                            var test = _metRefExistsCache[key];
                            // The requested target name and namespace are checked against the
                            // stored reference's parent ComplexType, not its Target; a reference
                            // without such a parent passes.
                            var pRef = test.GetParentOfType<ComplexType>();

                            if (wildRetName == null || (test.ReturnType != null && wildRetName.IsMatch(test.ReturnType.Name)))
                                if (wildRetNamespace == null || (test.ReturnType != null && wildRetNamespace.IsMatch(test.ReturnType.Namespace)))
                                    if (wildTName == null || pRef == null || wildTName.IsMatch(pRef.Name))
                                        if (wildTNamespace == null || pRef == null || wildTNamespace.IsMatch(pRef.Namespace))
                                            if (item.Parameters.Count == test.Parameters.Count)
                                            {
                                                if (hasParams)
                                                {
                                                    bool match = true;
                                                    for (int i = 0; i < item.Parameters.Count; i++)
                                                    {
                                                        if (test.Parameters.Count > i)
                                                        {
                                                            var p = item.Parameters[i];
                                                            if (test.Parameters[i].ReturnType.IsEqual(p.ReturnType))
                                                                continue;
                                                        }

                                                        match = false;
                                                        break;
                                                    }
                                                    // A parameter mismatch returns the list as it
                                                    // stands, which is empty because only one key is
                                                    // examined.
                                                    if (!match)
                                                        return new FindItemsResult(refs);

                                                    refs.Add(test);
                                                }
                                                else
                                                    refs.Add(test);
                                            }
                        }
                    }
                }
            }

            return new FindItemsResult(refs);
        }

        /// <summary>
        /// No wildcard handling: only an exact name and namespace hit in the variable reference
        /// cache is returned, and hasWildcards stays false.
        /// </summary>
        private FindItemsResult FindVariableRef(QueryItemOptions options, out bool hasWildcards)
        {
            hasWildcards = false;
            VariableRef item = options.Item as VariableRef;
            List<TypedItemRefBase> refs = new List<TypedItemRefBase>();

            using (Wildcard.OpenContext(WildcardOptions.CultureInvariant | WildcardOptions.IgnoreCase))
            {
                if (item != null)
                {
                    lock (_varRefExistsCache)
                    {
                        Tuple<string, string> key = new Tuple<string, string>(item.Name, item.Namespace);
                        if (_varRefExistsCache.ContainsKey(key))
                        {
                            var test = _varRefExistsCache[key];
                            refs.Add(test);
                        }
                    }
                }
            }

            return new FindItemsResult(refs);
        }

        /// <summary>
        /// When the request names a return type, the cached method's return type must match by name
        /// and namespace; otherwise any method cached under the key is returned.
        /// </summary>
        private bool GetMethod(GetItemOptions options, out GetItemResult result)
        {
            MethodRef item = (MethodRef)options.Item;
            result = null;

            if (item != null)
            {
                Method method = null;
                lock (_methodCache)
                {
                    if (_methodCache.TryGetValue(Tuple.Create(options.Item.Name, options.Item.Namespace), out method))
                    {
                        if (item.ReturnType != null)
                        {
                            if (method.ReturnType != null && item.ReturnType.Name.IsEqual(method.ReturnType.Name) && item.ReturnType.Namespace.IsEqual(method.ReturnType.Namespace))
                            {
                                result = new GetItemResult(method);
                                return true;
                            }
                        }
                        else
                        {
                            result = new GetItemResult(method);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns any variable cached under the key with no further checks.
        /// </summary>
        private bool GetVariable(GetItemOptions options, out GetItemResult result)
        {
            VariableRef item = (VariableRef)options.Item;
            result = null;

            if (item != null)
            {
                Variable variable = null;
                lock (_variableCache)
                {
                    if (_variableCache.TryGetValue(Tuple.Create(options.Item.Name, options.Item.Namespace), out variable))
                    {
                        result = new GetItemResult(variable);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A property cached under the key is returned directly unless it has a declaring parent
        /// and the request has a target, in which case the stricter checks below apply.
        /// </summary>
        private bool GetProperty(GetItemOptions options, out GetItemResult result)
        {
            var pref = options.Item as PropertyRef;
            result = null;

            if (pref != null)
            {
                Property prop = null;
                lock (_propertyCache)
                {
                    if (_propertyCache.TryGetValue(Tuple.Create(options.Item.Name, options.Item.Namespace), out prop))
                    {
                        bool success = true;
                        // When both sides are present: the target must be a TypeRef naming the
                        // declaring type; if the request has a return type it must match; and only
                        // then, if both values are set, they must be equal. Without a requested
                        // return type the values are not compared.
                        if (prop.DeclaringParent != null && pref.Target != null)
                        {
                            if (pref.Target is TypeRef && pref.Target.Name.IsEqual(prop.DeclaringParent.Name) && ((TypeRef)pref.Target).Namespace.IsEqual(prop.DeclaringParent.Namespace))
                            {
                                if (pref.ReturnType != null)
                                {
                                    if (prop.ReturnType != null && pref.ReturnType.Name.IsEqual(prop.ReturnType.Name) && pref.ReturnType.Namespace.IsEqual(prop.ReturnType.Namespace))
                                    {
                                        if (prop.Value != null && pref.Value != null && !prop.Value.IsEqual(pref.Value))
                                            success = false;
                                    }
                                    else
                                        success = false;
                                }
                            }
                            else
                                success = false;
                        }

                        if (success)
                            result = new GetItemResult(prop);

                        return success;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Base types are checked first and ignore flags; otherwise a cached type is returned only
        /// when its stored flags cover the normalised request.
        /// </summary>
        private bool GetComplexType(GetItemOptions options, out GetItemResult result)
        {
            TypeRef item = options.Item as TypeRef;
            result = null;


            if (item != null)
            {
                ComplexType ctype;
                lock (_baseTypes)
                {
                    ctype = (from hctype in _baseTypes
                               where hctype.Name.Equals(options.Item.Name, StringComparison.OrdinalIgnoreCase)
                                   && hctype.Namespace.Equals(options.Item.Namespace, StringComparison.OrdinalIgnoreCase)
                                   select hctype).FirstOrDefault();

                    if (ctype != null)
                    {
                        result = new GetItemResult(ctype);
                        return true;
                    }
                }

                lock (_typeCache)
                {
                    CacheComplexType complexType = null;
                    if (_typeCache.TryGetValue(Tuple.Create(options.Item.Name, options.Item.Namespace), out complexType))
                    {
                        //If the cached value fufils the requested flags, return
                        var applyFlags = GetCacheComplexTypeOptions(options.IncludeFlags);
                        // Example: cached with Properties and asked for Methods: coverage fails,
                        // IncludeFlags becomes Properties|Methods, false is returned, and
                        // GetItemInternal goes on to the wrapped context with the union.
                        if ((complexType.Flags & applyFlags) == applyFlags)
                        {
                            result = new GetItemResult(complexType.Item);
                            return true;
                        }

                        //In this case we did not find a value that matches unmatched flags, if the cached flags cover the any overlapping flags in the new flags, merge.
                        options.IncludeFlags = (complexType.Flags | options.IncludeFlags);
                        //This will trigger a new get operation, if still not found query logic will apply.
                    }
                }
            }

            return false;
        }
        #region Enumerator

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<ComplexType> GetEnumerator()
        {
            // Enumerates clones of the base types only; types added one at a time are not
            // included.
            return _baseTypes.Select(x => x.CreateClone()).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the collections when disposing and then drops the references, so any later call
        /// that touches these fields fails.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_baseTypes != null)
                    _baseTypes.Clear();
                if (_typeCache != null)
                    _typeCache.Clear();
                if (_variableCache != null)
                    _variableCache.Clear();
                if (_methodCache != null)
                    _methodCache.Clear();
                if (_propertyCache != null)
                    _propertyCache.Clear();
                if (_nullCache != null)
                    _nullCache.Clear();
                if (_typeRefExistsCache != null)
                    _typeRefExistsCache.Clear();
                if (_propRefExistsCache != null)
                    _propRefExistsCache.Clear();
                if (_metRefExistsCache != null)
                    _metRefExistsCache.Clear();
            }

            _baseTypes = null;
            _nullCache = null;
            _typeCache = null;
            _propertyCache = null;
            _methodCache = null;
            _variableCache = null;
            _typeRefExistsCache = null;
            _propRefExistsCache = null;
            _metRefExistsCache = null;
        }

        /// <summary>
        /// Returns a deferred sequence of clones of the base types; the set is read when the
        /// sequence is enumerated, not when this method returns.
        /// </summary>
        public IEnumerable<ComplexType> GetBaseTypes()
        {
            return _baseTypes.Select(x => x.CreateClone());
        }

        /// <summary>
        /// Clears every cache and the negative set but keeps base types, so GetComplexType and
        /// FindTypeRef still answer those after expiry.
        /// </summary>
        public void ExpireAll()
        {
            if (_typeCache != null)
                _typeCache.Clear();
            if (_variableCache != null)
                _variableCache.Clear();
            if (_methodCache != null)
                _methodCache.Clear();
            if (_propertyCache != null)
                _propertyCache.Clear();
            if (_typeRefExistsCache != null)
                _typeRefExistsCache.Clear();
            if (_propRefExistsCache != null)
                _propRefExistsCache.Clear();
            if (_metRefExistsCache != null)
                _metRefExistsCache.Clear();
            if (_varRefExistsCache != null)
                _varRefExistsCache.Clear();
            if(_nullCache != null)
                _nullCache.Clear();
        }

        /// <summary>
        /// The item must be an IReferableItem or a TypedItemRefBase; for anything else refBase
        /// stays null and reading its Name throws.
        /// </summary>
        public void ExpireItem(ITypedItem item)
        {
            TypedItemRefBase refBase = null;
            if (item is IReferableItem)
                refBase = ((IReferableItem)item).GetReference();
            else if (item is TypedItemRefBase)
                refBase = (TypedItemRefBase)item;

            // The key is removed from the negative set first, so the next lookup queries again
            // rather than returning a remembered miss.
            Tuple<string, string> key = new Tuple<string, string>(refBase.Name, refBase.Namespace);

            if (_nullCache.Contains(key))
                _nullCache.Remove(key);

            // Only the caches for the reference's kind are cleared; base types are untouched, so
            // an expired base type is still returned by GetComplexType.
            switch (refBase.ItemType)
            {
                case ItemTypes.PropertyReference:
                    {
                        if (_propertyCache.ContainsKey(key))
                            _propertyCache.Remove(key);

                        if (_propRefExistsCache.ContainsKey(key))
                            _propRefExistsCache.Remove(key);
                    }
                    break;
                case ItemTypes.MethodReference:
                    {
                        if (_methodCache.ContainsKey(key))
                            _methodCache.Remove(key);

                        if (_metRefExistsCache.ContainsKey(key))
                            _metRefExistsCache.Remove(key);
                    }
                    break;
                case ItemTypes.TypeReference:
                    {
                        if (_typeCache.ContainsKey(key))
                            _typeCache.Remove(key);

                        if (_typeRefExistsCache.ContainsKey(key))
                            _typeRefExistsCache.Remove(key);
                    }
                    break;
                case ItemTypes.VariableReference:
                    {
                        if (_variableCache.ContainsKey(key))
                            _variableCache.Remove(key);

                        if (_varRefExistsCache.ContainsKey(key))
                            _varRefExistsCache.Remove(key);
                    }
                    break;
            }
        }
    }
}

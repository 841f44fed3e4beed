namespace SourceCode.Runtime.Services.Forms.Services
{
    using SourceCode.ComponentModel;
    using SourceCode.Forms.Management;
    using SourceCode.Runtime.Services.Extensibility;
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using SourceCode.SmartObjects.Client;
    using SourceCode.Text.RegularExpressions;
    using System.Collections.Generic;

    /// <summary>
    /// Service for reading and saving Forms Theme definitions
    /// </summary>
    [RuntimeServiceExport]
    [HandlesType("Theme", "urn:SourceCode/SmartForms")]
    [HandlesType("urn:SourceCode/SmartForms/Theme")]
    public class ThemeService : BaseService
    {
        #region Declarations

        [Import(typeof(IThemeFactory))]
        private IThemeFactory _factory;

        private bool disposed;

        #endregion

        #region ctor(s)

        /// <summary>Initializes a new instance of the <see cref="ThemeService"/> class.</summary>
        public ThemeService() { }

        #endregion

        #region Methods

        /// <summary>Gets a complex type that exists in persisted storage using the specified options and includes optional reference information.</summary>
        /// <param name="options">The <see cref="GetItemOptions"/> to use when getting the complex type.</param>
        /// <param name="includeReferenceInfo">Flag to determine if reference information should be included.</param>
        /// <returns>A complex type that exists in persisted storage using the specified options and includes optional reference information.</returns>
        internal override GetItemResult GetComplexType(GetItemOptions options, bool includeReferenceInfo)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // A null item throws, while a non-type item fails at the cast before this check.
            var typeRef = (TypeRef)options.Item ?? throw new ObjectNullException("typeRef");
            // The base result is built first and then passed by reference, so the factory only
            // augments what the base service returned.
            var result = base.GetComplexType(options, includeReferenceInfo);

            var themes = _formsSessionData.GetThemes();
            if (themes != null)
            {
                // Names are compared exactly and case-sensitively, and only the first theme with
                // that name is used.
                var ti = themes.Where(t => t.Name == typeRef.Name).FirstOrDefault();
                if (ti != null)
                    _factory.Generate(ti, options, ref result);
            }

            return result;
        }

        /// <summary>Finds complex types that exists in persisted storage using the specified options.</summary>
        /// <param name="options">The options to use when querying persisted storage.</param>
        /// <returns>A complex type that exists in persisted storage using the specified options.</returns>
        internal override IEnumerable<TypedItemRefBase> FindComplexTypes(QueryItemOptions options)
        {
            if (this.disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (!(options.Item is TypeRef itemRef))
                throw new ArgumentNullException(nameof(itemRef));

            using var context = Wildcard.OpenContext(WildcardOptions.CaseInsensitive
                                                   | WildcardOptions.MatchType
                                                   | WildcardOptions.MatchNamespace
                                                   | WildcardOptions.MatchItem);

            var itemNamespace = FormalNamespace.Parse(itemRef.Namespace);
            // A missing base type becomes "*" for both namespace and name, so it matches the Theme
            // base type below.
            var itemBase = itemRef.BaseType ?? new TypeRef("*", "*");

            // Each query part is a pattern tested against the fixed Theme identity, so wildcard
            // queries can also select themes.
            if (Wildcard.Create(itemNamespace.RootNamespace).IsMatch("urn:SourceCode/SmartForms/Theme")
             && Wildcard.Create(itemBase.Namespace).IsMatch("urn:SourceCode/SmartForms")
             && Wildcard.Create(itemBase.Name).IsMatch("Theme"))
            {
                var themes = _formsSessionData.GetThemes();
                if (themes != null)
                {
                    // All themes are loaded and the query name is matched here as a wildcard,
                    // using the case-insensitive context opened above.
                    var wc = Wildcard.Create(itemRef.Name);
                    var objs = themes.Where(t => wc.IsMatch(t.Name)).Select(t => t);
                    if (objs != null)
                    {
                        foreach (var obj in objs)
                            yield return obj.GetTypeRef();
                    }
                }
            }
        }

        #endregion

        #region Overrides

        /// <summary>Releases the unmanaged resources allocated by the process and optionally releases the managed resources.</summary>
        /// <param name="disposing">To release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls skip clearing the factory, while the base dispose still runs every
            // time.
            if (!disposed)
            {
                _factory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}

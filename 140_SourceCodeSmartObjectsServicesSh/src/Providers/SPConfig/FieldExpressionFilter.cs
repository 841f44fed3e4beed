/*
 * Captures a SharePoint field as a flat set of nullable strings so two fields can be compared as
 * IExpressionFilter values. It is built either from a CSOM Field, copying each property only if it
 * was loaded, or from the REST model through TryGetProperty, which leaves a property null whenever
 * the lookup fails. Booleans, enums and Guids become text through ToString, so both sources yield
 * forms such as "True" or a hyphenated Guid. Equals compares most properties with
 * culture-invariant case folding, and GetHashCode XORs case-insensitive hashes of a subset of
 * them.
 */
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    /// <summary>
    /// As a struct it is copied on assignment and boxed whenever it is cast to IExpressionFilter or
    /// object.
    /// </summary>
    internal struct FieldExpressionFilter : IExpressionFilter
    {
        /// <summary>
        /// Properties with a private setter can be filled only by the constructors. Those with a
        /// public setter can also be changed later by callers.
        /// </summary>
        public string CanBeDeleted { get; private set; }

        public string DefaultValue { get; set; }

        public string Description { get; set; }

        public string Direction { get; set; }

        /// <summary>
        /// On the CSOM path this holds a bool as "True" or "False". On the REST path it is read as
        /// a string, so it holds whatever text the model stores.
        /// </summary>
        public string EnforceUniqueValues { get; set; }

        public string EntityPropertyName { get; private set; }

        /// <summary>
        /// From CSOM this is the FieldTypeKind enum member name, such as "Text". From REST it is
        /// the model's raw string.
        /// </summary>
        public string FieldTypeKind { get; private set; }

        public string Filterable { get; private set; }

        public string FromBaseType { get; private set; }

        public string Group { get; set; }

        public string Hidden { get; set; }

        /// <summary>
        /// Both paths render a Guid with its default ToString, the lower-case hyphenated form, so
        /// ids from CSOM and REST compare alike. Equals also ignores case here.
        /// </summary>
        public string Id { get; private set; }

        public string Indexed { get; set; }

        public string InternalName { get; private set; }

        public string JSLink { get; private set; }

        /// <summary>
        /// Holds "True" or "False" from either constructor, since both read a bool and call
        /// ToString.
        /// </summary>
        public string ReadOnlyField { get; set; }

        public string Required { get; set; }

        public string SchemaXml { get; set; }

        public string SchemaXmlWithResourceTokens { get; private set; }

        public string Scope { get; private set; }

        public string Sealed { get; private set; }

        public string Sortable { get; private set; }

        public string StaticName { get; set; }

        public string Title { get; set; }

        public string TypeAsString { get; set; }

        public string TypeDisplayName { get; private set; }

        public string TypeShortDescription { get; private set; }

        public string ValidationFormula { get; set; }

        public string ValidationMessage { get; set; }

        /// <summary>
        /// Filled only by the REST constructor. Neither Equals nor GetHashCode reads it, so two
        /// filters that differ only here are equal.
        /// </summary>
        public string ServiceDefined { get; set; }

        /// <summary>
        /// A constructor to create a FieldExpressionFilter from a SharePoint Client instance
        /// </summary>
        public FieldExpressionFilter(Microsoft.SharePoint.Client.Field field) : this()
        {
            // Each line asks IsPropertyAvailable first, so a property that the client context did
            // not load stays null instead of being read.
            DefaultValue = field.IsPropertyAvailable("DefaultValue") ? field.DefaultValue : null;
            Description = field.IsPropertyAvailable("Description") ? field.Description : null;
            // Boolean and enum values are turned into text here; for example, EnforceUniqueValues
            // true becomes "True".
            EnforceUniqueValues = field.IsPropertyAvailable("EnforceUniqueValues") ? field.EnforceUniqueValues.ToString() : null;
            FieldTypeKind = field.IsPropertyAvailable("FieldTypeKind") ? field.FieldTypeKind.ToString() : null;
            FromBaseType = field.IsPropertyAvailable("FromBaseType") ? field.FromBaseType.ToString() : null;
            Group = field.IsPropertyAvailable("Group") ? field.Group : null;
            Hidden = field.IsPropertyAvailable("Hidden") ? field.Hidden.ToString() : null;
            // Id is guarded like the other properties, so an unloaded Id is null here, unlike the
            // content type filter, which reads its Id without a check.
            Id = field.IsPropertyAvailable("Id") ? field.Id.ToString() : null;
            JSLink = field.IsPropertyAvailable("JSLink") ? field.JSLink : null;
            InternalName = field.IsPropertyAvailable("InternalName") ? field.InternalName : null;
            ReadOnlyField = field.IsPropertyAvailable("ReadOnlyField") ? field.ReadOnlyField.ToString() : null;
            Required = field.IsPropertyAvailable("Required") ? field.Required.ToString() : null;
            SchemaXml = field.IsPropertyAvailable("SchemaXml") ? field.SchemaXml : null;
            Scope = field.IsPropertyAvailable("Scope") ? field.Scope : null;
            Sealed = field.IsPropertyAvailable("Sealed") ? field.Sealed.ToString() : null;
            Sortable = field.IsPropertyAvailable("Sortable") ? field.Sortable.ToString() : null;
            StaticName = field.IsPropertyAvailable("StaticName") ? field.StaticName : null;
            TypeAsString = field.IsPropertyAvailable("TypeAsString") ? field.TypeAsString : null;
            TypeDisplayName = field.IsPropertyAvailable("TypeDisplayName") ? field.TypeDisplayName : null;
            TypeShortDescription = field.IsPropertyAvailable("TypeShortDescription") ? field.TypeShortDescription : null;
            // SchemaXmlWithResourceTokens is set only on this path, and the REST constructor
            // leaves it null. A CSOM-built filter and a REST-built filter for the same field
            // therefore differ once this property is loaded.
            SchemaXmlWithResourceTokens = field.IsPropertyAvailable("SchemaXmlWithResourceTokens") ? field.SchemaXmlWithResourceTokens : null;
            Filterable = field.IsPropertyAvailable("Filterable") ? field.Filterable.ToString() : null;
            EntityPropertyName = field.IsPropertyAvailable("EntityPropertyName") ? field.EntityPropertyName : null;
            CanBeDeleted = field.IsPropertyAvailable("CanBeDeleted") ? field.CanBeDeleted.ToString() : null;
            // The order of these assignments does not matter, since each one touches only its own
            // property.
            Title = field.IsPropertyAvailable("Title") ? field.Title : null;


        }

        /// <summary>
        /// A constructor to create a FieldExpressionFilter from a SharePoint REST API SOMD model
        /// </summary>
        public FieldExpressionFilter(SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces.IK2Field field) : this()
        {
            // Each TryGetProperty call fills its property only when it returns true; otherwise the
            // null set by this() remains.
            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.DefaultValue, out string defaultValue))
                DefaultValue = defaultValue;

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.Description, out string descriptionValue))
                Description = descriptionValue;


            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.EnforceUniqueValues, out string enforceUniqueValues))
                EnforceUniqueValues = enforceUniqueValues;

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.FieldTypeKind, out string fieldTypeKindValue))
                FieldTypeKind = fieldTypeKindValue;

            // FromBaseType is read as a string here, while the CSOM path stores a bool's ToString.
            // The two sources agree only if the model's text matches that form apart from case.
            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.FromBaseType, out string fromBaseType))
                FromBaseType = fromBaseType;

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.Group, out string group))
                Group = group;

            // Hidden is read as a bool and rendered with ToString, giving "True" or "False" as the
            // CSOM constructor does, so the two sources produce matching text.
            if (field.TryGetProperty<bool>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.Hidden, out bool hidden))
                Hidden = hidden.ToString();

            // Id is read as a Guid, so its text has the same format as on the CSOM path.
            if (field.TryGetProperty<Guid>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.Id, out Guid id))
                Id = id.ToString();

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.JSLink, out string jsLink))
                JSLink = jsLink;

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.InternalName, out string internalName))
                InternalName = internalName;

            if (field.TryGetProperty<bool>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.ReadOnlyField, out bool isReadOnlyField))
                ReadOnlyField = isReadOnlyField.ToString();

            // Required is read as a string rather than a bool, so its text is whatever the model
            // holds. Because Equals ignores case, "true" still matches a CSOM "True".
            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.Required, out string required))
                Required = required;

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.SchemaXml, out string schemaXml))
                SchemaXml = schemaXml;

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.SchemaXml, out string scope))
                Scope = scope;

            // Sealed and Sortable, like Hidden, go through a bool read and ToString.
            if (field.TryGetProperty<bool>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.Sealed, out bool sealedResult))
                Sealed = sealedResult.ToString();

            if (field.TryGetProperty<bool>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.Sortable, out bool sortable))
                Sortable = sortable.ToString();

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.StaticName, out string staticName))
                StaticName = staticName;

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.Title, out string title))
                Title = title;

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.TypeAsString, out string typeAsString))
                TypeAsString = typeAsString;

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.TypeDisplayName, out string typeDisplayName))
                TypeDisplayName = typeDisplayName;

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.TypeShortDescription, out string typeShortDescription))
                TypeShortDescription = typeShortDescription;

            // Filterable is read as a string here, whereas the CSOM path stores a bool's ToString.
            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.Filterable, out string filterable))
                Filterable = filterable;

            if (field.TryGetProperty<string>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.EntityPropertyName, out string entityPropertyName))
                EntityPropertyName = entityPropertyName;

            if (field.TryGetProperty<bool>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.SharePointField.CanBeDeleted, out bool canBeDeleted))
                CanBeDeleted = canBeDeleted.ToString();

            // The service-defined flag comes from a K2Fields key rather than a SharePointField
            // key, and it is kept as "True" or "False".
            if (field.TryGetProperty<bool>(SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.K2Fields.ServiceDefinedField, out bool serviceDefined))
                ServiceDefined = serviceDefined.ToString();

        }

        /// <summary>
        /// Returns false for an IExpressionFilter of another type, such as a content type filter.
        /// Otherwise it walks the &amp;&amp; chain, and the first unequal property stops it.
        /// </summary>
        public bool Equals(IExpressionFilter otherFilter)
        {
            //Determines if the other expression filter is a field expression filter
            FieldExpressionFilter otherFieldFilter;

            //If it is, create that object
            if (otherFilter is FieldExpressionFilter)
                otherFieldFilter = (FieldExpressionFilter)otherFilter;

            //Return false
            else
                return false;

            // A null property matches only another null. SchemaXml and Scope are compared
            // case-sensitively and the rest with culture-invariant case folding.
            return string.Equals(DefaultValue, otherFieldFilter.DefaultValue, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(Description, otherFieldFilter.Description, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(EnforceUniqueValues, otherFieldFilter.EnforceUniqueValues, StringComparison.InvariantCultureIgnoreCase) &&
                        string.Equals(FieldTypeKind, otherFieldFilter.FieldTypeKind, StringComparison.InvariantCultureIgnoreCase) &&
                            string.Equals(FromBaseType, otherFieldFilter.FromBaseType, StringComparison.InvariantCultureIgnoreCase) &&
                                string.Equals(Group, otherFieldFilter.Group, StringComparison.InvariantCultureIgnoreCase) &&
                                    string.Equals(Hidden, otherFieldFilter.Hidden, StringComparison.InvariantCultureIgnoreCase) &&
                                        string.Equals(Id, otherFieldFilter.Id, StringComparison.InvariantCultureIgnoreCase) &&
                                            string.Equals(InternalName, otherFieldFilter.InternalName, StringComparison.InvariantCultureIgnoreCase) &&
                                                string.Equals(ReadOnlyField, otherFieldFilter.ReadOnlyField, StringComparison.InvariantCultureIgnoreCase) &&
                                                    string.Equals(Required, otherFieldFilter.Required, StringComparison.InvariantCultureIgnoreCase) &&
                                                        string.Equals(SchemaXml, otherFieldFilter.SchemaXml) && string.Equals(Scope, otherFieldFilter.Scope) &&
                                                            string.Equals(Sealed, otherFieldFilter.Sealed, StringComparison.InvariantCultureIgnoreCase) &&
                                                                string.Equals(Sortable, otherFieldFilter.Sortable, StringComparison.InvariantCultureIgnoreCase) &&
                                                                    string.Equals(StaticName, otherFieldFilter.StaticName, StringComparison.InvariantCultureIgnoreCase) &&
                                                                        string.Equals(TypeAsString, otherFieldFilter.TypeAsString, StringComparison.InvariantCultureIgnoreCase) &&
                                                                            string.Equals(JSLink, otherFieldFilter.JSLink, StringComparison.InvariantCultureIgnoreCase) &&
                                                                                string.Equals(TypeDisplayName, otherFieldFilter.TypeDisplayName, StringComparison.InvariantCultureIgnoreCase) &&
                                                                                    string.Equals(TypeShortDescription, otherFieldFilter.TypeShortDescription, StringComparison.InvariantCultureIgnoreCase) &&
                                                                                        string.Equals(SchemaXmlWithResourceTokens, otherFieldFilter.SchemaXmlWithResourceTokens, StringComparison.InvariantCultureIgnoreCase) &&
                                                                                            string.Equals(Filterable, otherFieldFilter.Filterable, StringComparison.InvariantCultureIgnoreCase) &&
                                                                                                string.Equals(EntityPropertyName, otherFieldFilter.EntityPropertyName, StringComparison.InvariantCultureIgnoreCase) &&
                                                                                                    string.Equals(CanBeDeleted, otherFieldFilter.CanBeDeleted, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The runtime type is tested before casting, so a different object type returns false
            // rather than throwing. The cast to the interface boxes the struct for the typed
            // overload.
            return (obj is FieldExpressionFilter) && Equals((IExpressionFilter)obj);
        }

        /// <summary>
        /// XOR of hashes that ignore case like Equals, and Sortable is left out. Because Scope
        /// always equals SchemaXml on the REST path, their two hashes cancel each other. A null
        /// property hashes as 0.
        /// </summary>
        public override int GetHashCode()
        {
            // Consistency with Equals holds because hashing ignores case and skips Sortable, and
            // both make it coarser than Equals. Filters that are equal under Equals, even with
            // case-sensitive SchemaXml and Scope, therefore always yield the same XOR.
            return
                Hash(DefaultValue) ^
                Hash(Description) ^
                Hash(EnforceUniqueValues) ^
                Hash(FieldTypeKind) ^
                Hash(FromBaseType) ^
                Hash(Group) ^
                Hash(Hidden) ^
                Hash(Id) ^
                Hash(JSLink) ^
                Hash(InternalName) ^
                Hash(ReadOnlyField) ^
                Hash(Required) ^
                Hash(SchemaXml) ^
                Hash(Scope) ^
                Hash(Sealed) ^
                Hash(StaticName) ^
                Hash(TypeAsString) ^
                Hash(TypeDisplayName) ^
                Hash(TypeShortDescription) ^
                Hash(SchemaXmlWithResourceTokens) ^
                Hash(Filterable) ^
                Hash(EntityPropertyName) ^
                Hash(CanBeDeleted);
        }

        /// <summary>
        /// For example, Hash(null) is 0, and x ^ 0 is x, so an unloaded property leaves the
        /// combined hash unchanged. "True" and "TRUE" hash alike.
        /// </summary>
        private static int Hash(string value)
        {
            // InvariantCultureIgnoreCase is the same comparison that most of the Equals checks
            // use.
            return value == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(value);
        }
    }
}

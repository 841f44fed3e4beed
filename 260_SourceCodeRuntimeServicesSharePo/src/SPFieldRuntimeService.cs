/*
 * Exposes SharePoint list columns as complex types to the runtime type system. Each lookup passes
 * the requested TypeRef through Helper.ExtractObjects to recover the root namespace, server URL,
 * site URL, list title and target name. Requests outside the SharePoint Items namespace, or not
 * about Field, give empty results. FindTypeReferences lists every field of a list as a bare
 * TypeRef through ISPDataService. GetComplexType fetches one field and builds a ComplexType whose
 * members come from the field and its lookup or taxonomy metadata. Both paths build the same
 * nested parent namespace and mark built-in columns with the SPField flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Logging;
using SourceCode.Text.RegularExpressions;
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using SourceCode.Runtime.Services.Extensibility;
using Newtonsoft.Json;
using SourceCode.Deployment.Management;
#pragma warning disable SCSQ033
namespace SourceCode.Runtime.Services.SharePoint
{
    /// <summary>
    /// Registered as a runtime service for the "Field" type in urn:SourceCode/SharePoint and for
    /// the SharePoint Items namespace.
    /// </summary>
    [RuntimeServiceExport()]
    [HandlesType("Field", "urn:SourceCode/SharePoint")]
    [HandlesType("urn:SourceCode/SharePoint/Items")]
    public class SPFieldRuntimeService : SharePointRuntimeService
    {
        /// <summary>
        /// Supplied by MEF composition when the parameterless constructor is used; the
        /// four-argument constructor sets it directly. Every SharePoint read in this class goes
        /// through it.
        /// </summary>
        [Import(typeof(ISPDataService))]
        internal ISPDataService SPDataService;

        /// <summary>
        /// Holds the outcome of IsFlagsCompatibleVersion, which reassigns it on every call.
        /// </summary>
        internal bool? _isFlagsCompatibleVersion;

        public SPFieldRuntimeService() { }

        /// <summary>
        /// Throws for a null data service, query context or logger before anything is stored here;
        /// sessionName is handed to the base class without a check in this constructor.
        /// </summary>
        public SPFieldRuntimeService(ISPDataService spDataService, IQueryContext queryContext, ILogger logger, string sessionName)
            : base(spDataService, queryContext, logger, sessionName)
        {
            if (spDataService == null) { throw new ArgumentException("spDataService"); }
            if (queryContext == null) { throw new ArgumentException("queryContext"); }
            if (logger == null) { throw new ArgumentException("logger"); }
            SPDataService = spDataService;
        }

        /// <summary>
        /// Returns an empty list when the request is not about Field types in the Items namespace.
        /// It returns null when the list title, site URL or server URL is still empty, so callers
        /// see two different outcomes.
        /// </summary>
        public override IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
        {
            if (options == null) { throw new ArgumentNullException("options"); }

            TypeRef requestedType = (TypeRef)options.Item;
            TypeRef typeReference;

            System.Collections.Generic.Dictionary<string, string> parts;

            // Inside this legacy, case-insensitive wildcard context the requested names act as
            // patterns. For example, a requested name of "fi*" or "*" matches the fixed string
            // "Field".
            using (Wildcard.OpenContext(WildcardOptions.Legacy | WildcardOptions.IgnoreCase))
            {
                parts = Helper.ExtractObjects(requestedType, out typeReference);
                string rootNameSpace = parts["RootNamespace"];

                bool matchesName = true;
                bool matchesParentNamespace = true;
                // With no inner type reference, only the root namespace is tested.
                if (typeReference != null)
                {
                    matchesName = Wildcard.Create(typeReference.Name).IsMatch("Field");
                    matchesParentNamespace = Wildcard.Create(typeReference.Namespace).IsMatch("urn:SourceCode/SharePoint");
                }
                if (!(Wildcard.Create(rootNameSpace).IsMatch("urn:SourceCode/SharePoint/Items") && matchesParentNamespace && matchesName)) { return new List<TypeRef>(); }

                string listName = parts["ListTitle"];
                string targetName = parts["TargetName"];
                string siteURL = parts["SiteURL"];
                string serverURL = parts["ServerURL"];

                // When listname is null the user is still busy filling in the parameters
                if (string.IsNullOrEmpty(listName) || string.IsNullOrEmpty(siteURL) || string.IsNullOrEmpty(serverURL)) { return null; }

                // targetName is passed along but may be empty here; only the list, site and server
                // values must be set.
                IEnumerable<ISPField> allFields = SPDataService.GetSharePointFields(targetName, listName, serverURL, siteURL);

                List<TypeRef> types = new List<TypeRef>();

                // Each field is converted by ToTypeRef. Each reference therefore carries the same
                // name, parent namespace and base type that ToComplexType gives the full type.
                allFields.ToList().ForEach(filteredField =>
                {
                    types.Add(ToTypeRef(filteredField));
                });
                return types;
            }
        }

        /// <summary>
        /// Builds a reference with no members, used when listing a list's fields.
        /// </summary>
        public TypeRef ToTypeRef(ISPField field)
        {
            if (field == null) { throw new ArgumentNullException("field"); }

            FormalNamespace parentNamespace = GetParentNamespace(field);
            TypeRef typeRef = new TypeRef(field.Name, parentNamespace.ToString(), Helper.BaseTypes.FieldItemTypeBase);

            // A field counts as a built-in column when its kind is SharePoint or None.
            if (field.FieldKind == FieldType.SharePoint || (int)field.FieldKind == (int)FieldType.None)
                typeRef.Flags |= ComplexTypeFlags.SPField;

            return typeRef;
        }

        /// <summary>
        /// Unlike FindTypeReferences, the root namespace is checked with a plain case-insensitive
        /// ordinal comparison rather than a wildcard. An inner reference must inherit from Field,
        /// not just match its name.
        /// </summary>
        public override GetItemResult GetComplexType(GetItemOptions options)
        {
            if (options == null) { throw new ArgumentNullException("options"); }

            TypeRef requested = (TypeRef)options.Item;

            #region Check if this call relates to Field or Item complex type

            TypeRef typeReference;
            var parts = Helper.ExtractObjects(requested, out typeReference);
            string rootNameSpace = parts["RootNamespace"];

            bool matchesInheritedName = true;
            bool matchesNull = typeReference == null;

            if (!matchesNull)
                matchesInheritedName = typeReference.IsInheritedFrom("Field", "urn:SourceCode/SharePoint");

            // For example, a root of "urn:sourcecode/sharepoint/items" with no inner reference
            // passes. Any other root returns an empty GetItemResult.
            if (!(rootNameSpace.Equals("urn:SourceCode/SharePoint/Items", StringComparison.OrdinalIgnoreCase) && (matchesNull | matchesInheritedName)))
                return new GetItemResult();

            #endregion Check if this call relates to Field or Item complex type

            string fieldName = parts["TargetName"];
            string listName = parts["ListTitle"];
            string siteURL = parts["SiteURL"];
            string serverURL = parts["ServerURL"];

            // When listname is null the user is still busy filling in the parameters
            if (string.IsNullOrEmpty(listName) || string.IsNullOrEmpty(siteURL) || string.IsNullOrEmpty(serverURL) || string.IsNullOrEmpty(fieldName)) { return new GetItemResult(); }
            // fieldName comes from TargetName, so exactly one named field is requested. A null
            // field falls through to the empty result at the end.
            ISPField field = SPDataService.GetSharePointField(fieldName, listName, serverURL, siteURL);

            if (field != null && requested != null)
            {
                // On this branch the field is converted without looking at the requested flags.
                if (!IsFlagsCompatibleVersion())
                {
                    return new GetItemResult(ToComplexType(field, options));
                }
                else
                {
                    //For SPCustomField ( eg Telephone, Currency etc)
                    bool isSPCustomFieldType = field.FieldKind == FieldType.Custom && requested.Flags == ComplexTypeFlags.None;
                    //For SPOOTBField Type that does not have custom properties (all except Taxonomy and lookup field)
                    bool isSPOOTBFieldType = field.FieldKind == FieldType.SharePoint || ((int)field.FieldKind == (int)FieldType.None) && requested.Flags == ComplexTypeFlags.SPField;
                    //When user tries to Refresh Consume Complex Type
                    //Check if the Type is Field and the Runtime Field Type is None
                    bool isRefreshConsume = ((int)field.FieldKind == (int)FieldType.None) && requested.Flags == ComplexTypeFlags.None;
                    // Because && binds tighter than ||, isSPOOTBFieldType is true for any
                    // SharePoint-kind field whatever the requested flags. A None-kind field
                    // qualifies only when SPField was requested. A Custom field needs the None
                    // flags. Example: a Custom field requested with SPField matches none of the
                    // three tests, so an empty result is returned.
                    if (isSPCustomFieldType || isSPOOTBFieldType || isRefreshConsume)
                        return new GetItemResult(ToComplexType(field, options));
                }
            }

            return new GetItemResult();
        }

        /// <summary>
        /// Name, namespace, base type, display name and the SPField flag are always set. Members
        /// are added only when the Metadata option is present.
        /// </summary>
        public ComplexType ToComplexType(ISPField field, GetItemOptions options)
        {
            if (field == null) { throw new ArgumentNullException("field"); }
            if (options == null) { throw new ArgumentNullException("options"); }

            FormalNamespace parentNamespace = GetParentNamespace(field);
            ComplexType fieldType = new ComplexType(field.Name, parentNamespace.ToString(), Helper.BaseTypes.FieldItemTypeBase);

            // The property namespace is derived from this type's namespace and name, so every
            // member sits under this field's own type.
            if (options.Contains(GetOptionFlags.Metadata))
            {
                // Create properties
                FormalNamespace propertyNamespace = Helper.GetPropertyNamespace(fieldType.Namespace, fieldType.Name);

                // Each property carries the field's current value: Id as a Guid, IsHidden as
                // yes/no, the rest as text.
                Property idProperty = new Property("Id", propertyNamespace.ToString(),
                  new TypeRef(DataType.Guid), AssignableModifiers.Property,
                  new ValueRef(field.Id), true);
                fieldType.Members.Add(idProperty);

                Property complexTypeProperty = new Property("FieldTypeAsString", propertyNamespace.ToString(),
                  new TypeRef(DataType.Text), AssignableModifiers.Property,
                  new ValueRef(field.FieldTypeAsString));
                fieldType.Members.Add(complexTypeProperty);

                Property internalNameProperty = new Property("InternalName", propertyNamespace.ToString(),
                  new TypeRef(DataType.Text), AssignableModifiers.Property,
                  new ValueRef(field.InternalName), true);
                fieldType.Members.Add(internalNameProperty);

                Property titleProperty = new Property("FieldTitle", propertyNamespace.ToString(),
                  new TypeRef(DataType.Text), AssignableModifiers.Property,
                  new ValueRef(field.FieldTitle), true);
                fieldType.Members.Add(titleProperty);

                Property entityPropertyNameProperty = new Property("EntityPropertyName", propertyNamespace.ToString(),
                  new TypeRef(DataType.Text), AssignableModifiers.Property,
                  new ValueRef(field.EntityPropertyName), true);
                fieldType.Members.Add(entityPropertyNameProperty);

                Property isHiddenProperty = new Property("IsHidden", propertyNamespace.ToString(),
                  new TypeRef(DataType.YesNo), AssignableModifiers.Property,
                  new ValueRef(field.IsHidden), true);
                fieldType.Members.Add(isHiddenProperty);

                // Both helpers add members only for metadata keys that are present, so an ordinary
                // column gets just the six base properties.
                AddLookupListFieldMetaDataProperties(fieldType, field, propertyNamespace);
                AddTaxonomyFieldMetaDataProperties(fieldType, field, propertyNamespace);
            }
            fieldType.DisplayName = field.Name;

            // Uses the same built-in rule as ToTypeRef; Custom and other kinds stay unflagged.
            if (field.FieldKind == FieldType.SharePoint || (int)field.FieldKind == (int)FieldType.None)
                fieldType.Flags |= ComplexTypeFlags.SPField;

            return fieldType;
        }

        /// <summary>
        /// Adds up to three text properties, one per lookup key found. A null or empty MetaData
        /// dictionary adds nothing. metaDataValue is overwritten by each TryGetValue, so each
        /// property takes only its own key's value.
        /// </summary>
        private void AddLookupListFieldMetaDataProperties(ComplexType fieldComplexType, ISPField field, FormalNamespace ns)
        {
            var metaDataDictionary = field.MetaData;
            if (metaDataDictionary != null && metaDataDictionary.Count > 0)
            {
                string metaDataValue = String.Empty;

                //Add Lookup X ref properties to the Schema only in case of lookup List Field
                if (metaDataDictionary.TryGetValue("INTERNALNAME", out metaDataValue))
                {
                    Property lookupParentFieldProperty = new Property(
                        "LookupParentField",
                        ns.ToString(),
                        new TypeRef(DataType.Text),
                        AssignableModifiers.Property,
                        new ValueRef(metaDataValue)
                      );
                    fieldComplexType.Members.Add(lookupParentFieldProperty);
                }

                if (metaDataDictionary.TryGetValue("LOOKUPLIST", out metaDataValue))
                {
                    Property lookupListProperty = new Property(
                        "LookupList",
                        ns.ToString(),
                        new TypeRef(DataType.Text),
                        AssignableModifiers.Property,
                        new ValueRef(metaDataValue)
                      );
                    fieldComplexType.Members.Add(lookupListProperty);
                }

                if (metaDataDictionary.TryGetValue("LOOKUPFIELD", out metaDataValue))
                {
                    Property lookupFieldProperty = new Property(
                        "LookupField",
                        ns.ToString(),
                        new TypeRef(DataType.Text),
                        AssignableModifiers.Property,
                        new ValueRef(metaDataValue)
                      );
                    fieldComplexType.Members.Add(lookupFieldProperty);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the lookup helper for the term store and term set keys,
        /// adding up to two text properties.
        /// </summary>
        private void AddTaxonomyFieldMetaDataProperties(ComplexType fieldComplexType, ISPField field, FormalNamespace ns)
        {
            var metaDataDictionary = field.MetaData;
            if (metaDataDictionary.Count > 0)
            {
                string metaDataValue = String.Empty;

                //Add Lookup X ref properties to the Schema only in case of taxanomy list fields
                if (metaDataDictionary.TryGetValue("SSPID", out metaDataValue))
                {
                    Property termStorePropertyId = new Property(
                        "TermStoreId",
                        ns.ToString(),
                        new TypeRef(DataType.Text),
                        AssignableModifiers.Property,
                        new ValueRef(metaDataValue)
                      );
                    fieldComplexType.Members.Add(termStorePropertyId);
                }
                if (metaDataDictionary.TryGetValue("TERMSETID", out metaDataValue))
                {
                    Property termSetIdProperty = new Property(
                        "TermSetId",
                        ns.ToString(),
                        new TypeRef(DataType.Text),
                        AssignableModifiers.Property,
                        new ValueRef(metaDataValue)
                      );
                    fieldComplexType.Members.Add(termSetIdProperty);
                }
            }
        }
        /// <summary>
        /// Nests four levels: the Items root, then the server URL, then the site's relative path,
        /// then the list title. Each level is built from the string form of the one before it. The
        /// URL pieces come from the field's own list, not from the request.
        /// </summary>
        private FormalNamespace GetParentNamespace(ISPField field)
        {
            if (field == null) { throw new ArgumentNullException("field"); }
            //Get the complex type from the list definition
            string serverURL = field.List.Site.Server.URL;
            string siteURL = field.List.Site.RelativePath;
            string listName = field.List.Title;

            //Create the parent namespace
            FormalNamespace parentNamespace = new FormalNamespace(
              new FormalNamespace(
                new FormalNamespace(
                  "urn:SourceCode/SharePoint/Items", serverURL).ToString(),
                  siteURL).ToString(),
                  listName);
            return parentNamespace;
        }

        /// <summary>
        /// Creating a field type from a definition stream, or altering one, is not offered by this
        /// service.
        /// </summary>
        public override ComplexType Parse(System.IO.Stream definition, TypeRef baseType) { throw new NotSupportedException(); }
        public override System.IO.Stream Alter(IDeploymentContext context) { throw new NotSupportedException(); }

        internal bool IsFlagsCompatibleVersion()
        {
            _isFlagsCompatibleVersion = false;

            if (_isFlagsCompatibleVersion == null && QueryContext is Session)
            {
                // Picks the first complex type in the session model that inherits from neither the
                // SmartForms nor the SharePoint namespace and carries a host version.
                var complexTypeItem = ((Session)QueryContext).Model.Members.Cast<MemberItemBase>().Where(x => x is ComplexType
                                            && !x.IsInheritedFrom("urn:SourceCode/SmartForms")
                                            && !x.IsInheritedFrom("urn:SourceCode/SharePoint")
                                            && ((ComplexType)x).HostVersion != null)
                                      .FirstOrDefault();

                if (complexTypeItem != null)
                {
                    // Only a host version at or above this fixed minimum sets the result to true.
                    if (((ComplexType)complexTypeItem).HostVersion >= System.Version.Parse("4.12060.1625.0"))
                    {
                        _isFlagsCompatibleVersion = true;
                    }
                }
            }
            return _isFlagsCompatibleVersion.Value;
        }
    }
}
#pragma warning restore SCSQ033

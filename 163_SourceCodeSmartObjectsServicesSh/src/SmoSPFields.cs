/*
 * Builds the set of SmartObject property definitions for a SharePoint list, for a list narrowed to
 * one content type, or for a content type alone. Each constructor stores its inputs in fields and
 * runs one initializer. The initializer walks the relevant FieldCollection, skips fields rejected
 * by ignoreFieldCreation or whose internal name is already present, and passes each remaining
 * field to addSmoSPField, which turns it into one or more ISmoSPField entries by field type. Both
 * list-based paths also append a link-to-item and a folder property. Every path ends by sorting
 * with SmoSPFieldComparer. Content service settings decide hidden-field inclusion, naming, and
 * whether extra value properties are produced.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint.Client;
    using SourceCode.SharePoint.Client;
    using SourceCode.SmartObjects.Services.SharePoint.Common;

    /// <summary>
    /// A custom collection that holds instances of <see cref="SmoSPField"/>.
    /// </summary>
    public class SmoSPFields : List<ISmoSPField>
    {
        private ContentService _contentService;
        private Context _context;
        private List _list;
        private ContentType _contentType;
        /// <summary>
        /// Passed to every content type property created in addComputedFields. It is true when the
        /// list has content types disabled, and it stays false in the content-type-only
        /// constructor.
        /// </summary>
        private Boolean _contentTypeFieldReadOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmoSPFields"/> class.
        /// </summary>
        /// <param name="contentService">The ContentService.</param>
        /// <param name="context">The context.</param>
        /// <param name="list">The list.</param>
        public SmoSPFields(ContentService contentService, Context context, List list)
        {
            _contentService = contentService;
            _context = context;
            _list = list;
            // The content type field can only be written when the list has content types enabled.
            _contentTypeFieldReadOnly = !list.ContentTypesEnabled;
            this.InitializeListSmoSPFields();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmoSPFields"/> class.
        /// </summary>
        /// <param name="contentService">The ContentService.</param>
        /// <param name="context">The context.</param>
        /// <param name="list">The list.</param>
        /// <param name="contentType">Type of the content.</param>
        public SmoSPFields(ContentService contentService, Context context, List list, ContentType contentType)
        {
            _contentService = contentService;
            _context = context;
            _list = list;
            _contentType = contentType;
            _contentTypeFieldReadOnly = !list.ContentTypesEnabled;
            // Runs last because it reads _list, _contentType and the settings through
            // _contentService, so all of them must be assigned first.
            this.InitializeListAndContentTypeSmoSPFields();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmoSPFields"/> class.
        /// </summary>
        /// <param name="contentService">The ContentService.</param>
        /// <param name="context">The SharePoint context.</param>
        /// <param name="contentType">Type of the content.</param>
        public SmoSPFields(ContentService contentService, Context context, ContentType contentType)
        {
            // _list is left null here. As a result ignoreFieldCreation never includes hidden
            // fields, and addFileFields passes a null list to SmoSPFileField.
            _contentType = contentType;
            _contentService = contentService;
            _context = context;
            this.InitializeContentTypeSmoSPFields();
        }

        private void InitializeListSmoSPFields()
        {
            this.addValidFields(_list.Fields);
            this.addLinkToItemField();
            this.addFolderField();
            // Sorting after all additions makes the final order depend only on the comparer, so
            // the fixed Folder and LinkToItem entries appended last still end up in sorted
            // position.
            this.Sort(new SmoSPFieldComparer());
        }

        private void InitializeListAndContentTypeSmoSPFields()
        {
            // The chosen content type's fields are added before the other content types are
            // scanned. addFilteredContentTypeFields then skips any field whose internal name
            // matches one of them.
            this.addContentTypesFields();
            this.addFilteredContentTypeFields();
            this.addLinkToItemField();
            this.addFolderField();
            this.Sort(new SmoSPFieldComparer());
        }

        private void InitializeContentTypeSmoSPFields()
        {
            this.addValidFields(_contentType.Fields);
            this.Sort(new SmoSPFieldComparer());
        }

        /// <summary>
        /// Returns true when the field should produce no property. FileLeafRef and BdcIdentity are
        /// always kept, even when hidden, because they return before the hidden check. Otherwise a
        /// field is dropped if it is hidden and hidden fields are not enabled, or if UsedProperty
        /// lists its name. Without a list, hidden fields are never enabled.
        /// </summary>
        private bool ignoreFieldCreation(Field field)
        {
            var includeHiddenFields = false;
            if (_list != null)
            {
                // Check if it is a library or list and apply the appropriate settings
                includeHiddenFields = _list.BaseType == BaseType.DocumentLibrary
                                ? _contentService.Settings.IncludeHiddenLibraryFields
                                : _contentService.Settings.IncludeHiddenListFields;
            }

            // We always include certain hidden fields
            if (field.InternalName.Equals(SmoSPFixedFields.FILELEAFREF_INTERNALNAME)
                || field.InternalName.Equals("BdcIdentity"))
            {
                return false;
            }

            // We always ignore System fields
            if ((field.Hidden && !includeHiddenFields) ||
                UsedProperty(field.InternalName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only for the fixed internal names in the switch. ignoreFieldCreation drops
        /// these whatever their Hidden flag, and any other name returns false.
        /// </summary>
        internal bool UsedProperty(string internalName)
        {
            switch (internalName)
            {
                case SmoSPFixedFields.EDIT_INTERNALNAME:
                case SmoSPFixedFields.LINKTITLE_INTERNALNAME:
                case SmoSPFixedFields.LINKTITLENOMENU_INTERNALNAME:
                case SmoSPFixedFields.DOCICON_INTERNALNAME:
                case SmoSPFixedFields.LINKFILENAME_INTERNALNAME:
                case SmoSPFixedFields.LINKFILENAMENOMENU_INTERNALNAME:
                case SmoSPFixedFields.FILESIZEDISPLAY_INTERNALNAME:
                case SmoSPFixedFields.PARENTVERSIONSTRING_INTERNALNAME:
                case SmoSPFixedFields.PARENTLEAFNAME_INTERNALNAME:
                case SmoSPFixedFields.SELECTFILENAME_INTERNALNAME:
                case SmoSPFixedFields.NAMEORTITLE_INTERNALNAME:
                case SmoSPFixedFields.PREVIEWONFORM_INTERNALNAME:
                case SmoSPFixedFields._DLC_DOCID_INTERNALNAME:
                case SmoSPFixedFields.URLNOMENU_INTERNALNAME:
                case SmoSPFixedFields.WORKSPACELINK_INTERNALNAME:
                    return true;
                default:
                    break;
            }

            return false;
        }

        private void addSmoSPField(Field field)
        {
            // Read once and passed to the constructors in the single-property branches below.
            var useInternalFieldName = _contentService.Settings.UseInternalFieldNames;
            // Types without a case fall through to a plain SmoSPField. The typed cases either add
            // a specialised property or delegate to a helper that may add two.
            switch (field.TypeAsString)
            {
                // If the type is not defined we add a generic ISmoSPField by default
                case SPFieldType.Attachments:
                    this.addAttachmentFields(field);
                    break;
                case SPFieldType.BusinessData:
                    this.addBusinessDataFields(field);
                    break;
                case SPFieldType.Computed:
                    this.addComputedFields(field);
                    break;
                case SPFieldType.Currency:
                    this.Add(new SmoSPCurrencyField(field, _context, useInternalFieldName));
                    break;
                case SPFieldType.File:
                    this.addFileFields(field);
                    break;
                case SPFieldType.Lookup:
                case SPFieldType.LookupMulti:
                    this.addLookupFields(field);
                    break;
                case SPFieldType.Number:
                    this.Add(new SmoSPNumberField(field, _context, useInternalFieldName));
                    break;
                case SPFieldType.TaxonomyFieldType:
                case SPFieldType.TaxonomyFieldTypeMulti:
                    // Taxonomy fields are added only when a term store id is configured. With
                    // Guid.Empty the field produces no property at all, not even a generic one.
                    if (!_contentService.Settings.TermStoreId.Equals(Guid.Empty))
                    {
                        this.addTaxonomyFields(field);
                    }

                    break;
                case SPFieldType.User:
                case SPFieldType.UserMulti:
                    this.addUserFields(field);
                    break;
                default:
                    this.Add(new SmoSPField(field, _context, useInternalFieldName));
                    break;
            }
        }

        /// <summary>
        /// Always adds the business data property. When ParseLookupFieldValues is on, a second
        /// instance built from the same field gets CreateValueDefinition, so one field yields two
        /// properties.
        /// </summary>
        private void addBusinessDataFields(Field field)
        {
            this.Add(new SmoSPBusinessDataField(field, _context, _contentService.Settings.UseInternalFieldNames));

            if (_contentService.Settings.ParseLookupFieldValues)
            {
                var bdcValueProperty = new SmoSPBusinessDataField(field, _context, _contentService.Settings.UseInternalFieldNames);
                bdcValueProperty.CreateValueDefinition();
                this.Add(bdcValueProperty);
            }
        }

        private void addAttachmentFields(Field field)
        {
            this.Add(new SmoSPField(field, _context, _contentService.Settings.UseInternalFieldNames));
        }

        /// <summary>
        /// The generic property is built before the switch, but the ContentType branch does not add
        /// it.
        /// </summary>
        private void addComputedFields(Field field)
        {
            var smoSPField = new SmoSPField(field, _context, _contentService.Settings.UseInternalFieldNames);
            switch (field.InternalName)
            {
                // The ContentType field becomes two properties: one for the name and one turned
                // into the Id definition by CreateIdDefinition. Both share the read-only flag from
                // _contentTypeFieldReadOnly.
                case SPSmoFields.CONTENTTYPE_INTERNALNAME:
                    // ContentType
                    var contentTypeProperty = new SmoSPContentTypeField(field, _context, _contentService.Settings.UseInternalFieldNames, _contentTypeFieldReadOnly);
                    this.Add(contentTypeProperty);

                    // ContentTypeId
                    contentTypeProperty = new SmoSPContentTypeField(field, _context, _contentService.Settings.UseInternalFieldNames, _contentTypeFieldReadOnly);
                    contentTypeProperty.CreateIdDefinition();
                    this.Add(contentTypeProperty);
                    break;

                case SPSmoFields.LINKTEMPLATENAME_INTERNALNAME:
                    // TemplateName
                    smoSPField.Title = _contentService.Settings.UseInternalFieldNames ? SPSmoFields.TEMPLATENAME_INTERNALNAME : "Template Name";
                    this.Add(smoSPField);
                    break;

                default:
                    this.Add(smoSPField);
                    break;
            }
        }

        /// <summary>
        /// Always adds a LinkFilename entry. CreateFileNameDefinition makes it a service-defined,
        /// writable, non-required Text property. For a content type whose id starts with "0x0120",
        /// the folder prefix also used at the attachments check below, the file property itself is
        /// omitted and the name takes the field's Required flag.
        /// </summary>
        private void addFileFields(Field field)
        {
            var smoSPField = new SmoSPFileField(field, _context, _list, _contentService.Settings.UseInternalFieldNames);
            var linkFilename = new SmoSPFileField(field, _context, _list, _contentService.Settings.UseInternalFieldNames);
            linkFilename.CreateFileNameDefinition();

            if (_contentType != null && _contentType.Id.ToString().StartsWith("0x0120"))
            {
                // Set after CreateFileNameDefinition so it overrides the false value that method
                // assigns.
                linkFilename.Required = field.Required;
            }
            else
            {
                this.Add(smoSPField);
            }

            this.Add(linkFilename);
        }

        private void addFolderField()
        {
            // A fixed, service-defined property that does not come from any SharePoint field.
            this.Add(new SmoSPFolderField());
        }

        private void addLinkToItemField()
        {
            // Also service-defined. Only its title depends on the UseInternalFieldNames setting.
            this.Add(new SmoSPLinkToItemField(_contentService.Settings));
        }

        private void addLookupFields(Field field)
        {
            this.Add(new SmoSPLookupField(field, _context, _contentService.Settings.UseInternalFieldNames));

            //// Lookup value
            if (!field.ReadOnlyField && _contentService.Settings.ParseLookupFieldValues)
            {
                var spLookupField = new SmoSPLookupField(field, _context, _contentService.Settings.UseInternalFieldNames);

                spLookupField.CreateValueDefinition();
                this.Add(spLookupField);
            }
        }

        private void addUserFields(Field field)
        {
            this.Add(new SmoSPUserField(field, _context, _contentService.Settings.UseInternalFieldNames));

            // Same two-property pattern as lookups, but read-only user fields still get the value
            // property.
            if (_contentService.Settings.ParseLookupFieldValues)
            {
                var spUserValueProperty = new SmoSPUserField(field, _context, _contentService.Settings.UseInternalFieldNames);
                spUserValueProperty.CreateValueDefinition();
                this.Add(spUserValueProperty);
            }
        }

        private void addTaxonomyFields(Field field)
        {
            //// MMS
            var smoSPField = new SmoSPTaxonomyField(field, _context, _contentService.Settings.UseInternalFieldNames);
            this.Add(smoSPField);

            //// Lookup value
            if (_contentService.Settings.ParseLookupFieldValues)
            {
                smoSPField = new SmoSPTaxonomyField(field, _context, _contentService.Settings.UseInternalFieldNames);

                smoSPField.CreateValueDefinition();
                this.Add(smoSPField);
            }
        }

        /// <summary>
        /// Walks the collection by index. Entries whose indexer throws InvalidCastException are
        /// skipped, and other exceptions propagate. A field is converted only if no existing entry
        /// has its internal name, so the first occurrence of a name wins.
        /// </summary>
        private void addValidFields(FieldCollection targetFields)
        {
            Field field = null;
            for (int index = 0; index < targetFields.Count; index++)
            {
                try
                {
                    field = targetFields[index];
                }
                catch (InvalidCastException)
                {
                    continue;
                }

                if (!this.ignoreFieldCreation(field))
                {
                    // Compares against the field's own internal name. Derived entries such as
                    // LinkFilename use different names and do not block this check.
                    if (this.Where(f => f.InternalName.Equals(field.InternalName)).Count().Equals(0))
                    {
                        this.addSmoSPField(field);
                    }
                }
            }
        }

        private List<Field> getContentTypesFields()
        {
            // Collects the fields of the chosen content type so each field of the list's content
            // types can be checked against them by internal name.
            var contentTypeFields = new List<Field>();
            for (int index = 0; index < _contentType.Fields.Count - 1; index++)
            {
                try
                {
                    // An entry whose indexer throws InvalidCastException is left out of the
                    // comparison list, so a matching field from another content type would not be
                    // excluded by it.
                    contentTypeFields.Add(_contentType.Fields[index]);
                }
                catch (InvalidCastException)
                {
                }
            }

            return contentTypeFields;
        }

        private void addContentTypesFields()
        {
            this.addValidFields(_contentType.Fields);
        }

        /// <summary>
        /// Adds fields from the list's other content types that are not part of the chosen one, so
        /// the resulting properties can cover items of any content type in the list. FileLeafRef is
        /// remembered along the way for the fallback at the end.
        /// </summary>
        private void addFilteredContentTypeFields()
        {
            var contentTypesFields = this.getContentTypesFields();
            Field linkFilenameField = null;
            Field field = null;
            foreach (var contentType in _list.ContentTypes)
            {
                for (int index = 0; index < contentType.Fields.Count - 1; index++)
                {
                    var include = true;
                    try
                    {
                        field = contentType.Fields[index];
                    }
                    catch (InvalidCastException)
                    {
                        continue;
                    }

                    if (field.InternalName.Equals(SmoSPFixedFields.FILELEAFREF_INTERNALNAME))
                    {
                        // Recorded before the exclusion checks, so it is captured even when the
                        // field is later skipped or already present.
                        linkFilenameField = field;
                    }

                    // Do not append attachments to Folder type
                    if (field.InternalName.Equals(SPSmoFields.ATTACHMENTS_INTERNALNAME)
                        && _contentType.Id.ToString().StartsWith("0x0120"))
                    {
                        continue;
                    }

                    // A linear scan by internal name. For example, a list content type carrying
                    // Title, which the chosen type also has, sets include to false, and Title is
                    // not added twice.
                    foreach (Field contentTypesField in contentTypesFields)
                    {
                        if (field.InternalName.Equals(contentTypesField.InternalName))
                        {
                            include = false;
                            break;
                        }
                    }

                    // We always ignore certain hidden fields
                    if (this.ignoreFieldCreation(field))
                    {
                        continue;
                    }

                    if (include)
                    {
                        // Prevents the same field from being added again when several list content
                        // types share it.
                        if (this.Where(f => f.InternalName.Equals(field.InternalName)).Count().Equals(0))
                        {
                            this.addSmoSPField(field);
                        }
                    }
                }
            }

            // This is a special case when we do not have access to the content type property
            // in which case the list item LinkFilename is hidden 
            if (linkFilenameField != null)
            {
                // If an earlier File field went through addFileFields, a LinkFilename entry
                // already exists and this fallback is skipped. Otherwise the remembered
                // FileLeafRef supplies the file properties.
                if (!this.Exists(s => s.InternalName.Equals(SmoSPFixedFields.LINKFILENAME_INTERNALNAME)))
                {
                    this.addFileFields(linkFilenameField);
                }
            }
        }
    }
}

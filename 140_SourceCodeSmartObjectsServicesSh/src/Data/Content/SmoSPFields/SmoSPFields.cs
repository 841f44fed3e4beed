/*
 * Builds a list of field descriptors for a SharePoint list, a content type or both, from either
 * client-object fields or K2List and K2Field metadata. Every public constructor first chains to
 * the private context constructor. It then stores its sources and the service configuration, and
 * runs one initializer. That initializer feeds candidate fields to AddValidFields and appends
 * extra fields in a fixed order. IgnoreFieldCreation and UsedProperty decide which fields are
 * skipped, based on the hidden-field switches and the list's base type. For a list with a default
 * content type, GetListFields first copies that content type's Required and Hidden flags onto the
 * list's own fields.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Data.Content.SmoSPFields
{
    using SharePointService = SourceCode.SmartObjects.Services.SharePoint.SharePointService;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint.Client;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SharePoint15.Client.CSOMFunctions;
    using SourceCode.SmartObjects.Services.SharePoint.Fields;
    using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
    using SourceCode.SmartObjects.Services.SharePoint15.Common;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

    /// <summary>
    /// Holds a collection of CALRELIO metadata fields that describe a SharePoint list, library, content type, or CALRELIO client view
    /// </summary>
    public partial class SmoSPFields : List<ISmoSPField>
    {
        /// <summary>
        /// Service configuration read during construction; supplies the IncludeHiddenLibraryFields
        /// and IncludeHiddenListFields switches used by both IgnoreFieldCreation overloads.
        /// </summary>
        private readonly Configuration _serviceSettings;
        private readonly Context _context;
        private readonly List _list;
        private readonly ContentType _contentType;
        private readonly K2List _k2List;
        private readonly IK2ContentType _k2ContentType;
        /// <summary>
        /// True when the list has content types disabled; the constructors that take only a content
        /// type leave it false.
        /// </summary>
        private readonly bool _contentTypeFieldReadOnly;
        /// <summary>
        /// Set only by the private context constructor, so the internal K2List constructor leaves
        /// it at its default value.
        /// </summary>
        private readonly SharePointVersion _sharePointVersion;
        private readonly List<Field> _underscribedFields = new List<Field>();
        private readonly List<K2Field> _underscribedK2Fields = new List<K2Field>();

        /// <summary>
        /// Stores only the K2List, the configuration and the read-only flag; it sets no context and
        /// runs no initializer, so the collection starts empty.
        /// </summary>
        internal SmoSPFields(K2List k2List)
        {
            _k2List = k2List;
            _serviceSettings = SharePointService.Configuration;
            _contentTypeFieldReadOnly = !k2List.GetProperty<bool>("ContentTypesEnabled");
        }

        /// <summary>
        /// Every public constructor chains here to store the client context and detect the
        /// SharePoint version before its own fields are assigned.
        /// </summary>
        private SmoSPFields(Context context)
        {
            _context = context;
            _sharePointVersion = RuntimeHelper.GetSharePointVersion(_context);
        }

        #region Constructors
        public SmoSPFields(Context context, List list)
            : this(context)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            _serviceSettings = SharePointService.Configuration;
            _list = list;
            _contentTypeFieldReadOnly = !list.ContentTypesEnabled;

            // Runs last, after _list, the configuration and the read-only flag are assigned,
            // because the initializer and IgnoreFieldCreation read them.
            InitializeListSmoSPFields();
        }

        public SmoSPFields(Context context, List list, ContentType contentType)
            : this(context)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            _serviceSettings = SharePointService.Configuration;
            _list = list;
            _contentType = contentType;
            _contentTypeFieldReadOnly = !list.ContentTypesEnabled;

            InitializeListAndContentTypeSmoSPFields();
        }

        public SmoSPFields(Context context, List spList, K2List k2List)
            : this(context)
        {
            if (k2List == null)
            {
                throw new ArgumentNullException("list");
            }

            _serviceSettings = SharePointService.Configuration;
            _list = spList;
            _k2List = k2List;
            _contentTypeFieldReadOnly = !k2List.GetProperty<bool>("ContentTypesEnabled");

            InitializeK2ListSmoSPFields();
        }

        public SmoSPFields(Context context, List spList, K2List k2List, ContentType spContentType, IK2ContentType k2ContentType)
            : this(context)
        {
            if (k2List == null)
            {
                throw new ArgumentNullException("list");
            }

            _serviceSettings = SharePointService.Configuration;
            _list = spList;
            _k2List = k2List;
            _contentType = spContentType;
            _k2ContentType = k2ContentType;
            _contentTypeFieldReadOnly = !k2List.GetProperty<bool>("ContentTypesEnabled");

            InitializeK2ListAndK2ContentTypeSmoSPFields();
        }

        public SmoSPFields(Context context, ContentType contentType)
            : this(context)
        {
            _contentType = contentType;
            _serviceSettings = SharePointService.Configuration;

            // No list is stored on this path, so IgnoreFieldCreation treats hidden fields as not
            // allowed whatever the configuration says.
            InitializeContentTypeSmoSPFields();
        }

        public SmoSPFields(Context context, ContentType spContentType, K2ContentType k2ContentType)
            : this(context)
        {
            _contentType = spContentType;
            _k2ContentType = k2ContentType;
            _serviceSettings = SharePointService.Configuration;

            InitializeK2ContentTypeSmoSPFields();
        }
        #endregion

        /// <summary>
        /// Returns the list's fields with the default content type's Required and Hidden flags
        /// merged in when at most one qualifying content type remains; otherwise returns
        /// list.Fields untouched.
        /// </summary>
        private IEnumerable<Field> GetListFields(List list)
        {
            ContentType defaultContentType = new ContentTypeFunctions(_context).GetDefaultContentType(list);
            var overridingFields = new List<Field>();
            var listContentTypes = list.ContentTypes.ToList();
            // Keeps content types whose Id does not start with 0x0120, plus those starting with
            // one of the three listed longer prefixes; only the kept ones are counted below.
            listContentTypes = listContentTypes.Where(ct => ct.Id.ToString().StartsWith("0x0120D520") || ct.Id.ToString().StartsWith("0x012002") || ct.Id.ToString().StartsWith("0x012004") || !ct.Id.ToString().StartsWith("0x0120")).ToList();
            // Example: a default content type plus one entry removed by the filter leaves Count 1,
            // so flags are merged; two kept content types skip the merge.
            if (defaultContentType != null && listContentTypes.Count<ContentType>() < 2)
            {
                foreach (Field field in list.Fields)
                {
                    // Same reference as field, so the assignments below change the Field object
                    // held by list.Fields itself rather than a copy.
                    Field overridingField = field;

                    // Read-only fields are kept with their own flags and never matched against the
                    // content type.
                    if (field.ReadOnlyField)
                    {
                        // Buildin fields
                        overridingFields.Add(overridingField);
                        continue;
                    }

                    foreach (Field f in defaultContentType.Fields)
                    {
                        // Matching is by InternalName ignoring case, and a field absent from the
                        // content type keeps its list values. Example: list field Status with
                        // Required false and content-type Status with Required true ends up
                        // Required true.
                        if (field.InternalName.Equals(f.InternalName, StringComparison.OrdinalIgnoreCase))
                        {
                            if (overridingField.Required != f.Required)
                            {
                                overridingField.Required = f.Required;
                            }
                            if (overridingField.Hidden != f.Hidden)
                            {
                                overridingField.Hidden = f.Hidden;
                            }

                            break;
                        }
                    }

                    overridingFields.Add(overridingField);
                }

                return overridingFields;
            }

            return list.Fields;
        }

        #region Initialization
        private void InitializeListSmoSPFields()
        {
            // Fields pass through AddValidFields before the link and folder fields are appended.
            this.AddValidFields(this.GetListFields(this._list).ToList<Field>());
            this.AddLinkToItemField();
            this.AddFolderField();
        }

        private void InitializeListAndContentTypeSmoSPFields()
        {
            this.AddValidFields(this._contentType.Fields.ToList<Field>());
            this.AddFilteredContentTypeFields();
            this.AddLinkToItemField();
            this.AddFolderField();
            this.AddContentTypeDependantListFields();
        }

        private void InitializeContentTypeSmoSPFields()
        {
            this.AddValidFields(this._contentType.Fields.ToList<Field>());
            // Only this content-type-only path sorts, ordering by Title with SmoSPFieldComparer;
            // the other initializers shown keep insertion order.
            this.Sort(new SmoSPFieldComparer());
        }

        /// <summary>
        /// Returns true when the field should be skipped. Example: a hidden field in a document
        /// library with IncludeHiddenLibraryFields false is skipped; with it true, only
        /// UsedProperty can still skip it.
        /// </summary>
        private bool IgnoreFieldCreation(Field field)
        {
            var hiddenFieldsAllowed = false;

            if (this._list != null)
            {
                // Document libraries use the library switch, every other base type uses the list
                // switch.
                hiddenFieldsAllowed = (this._list.BaseType == BaseType.DocumentLibrary) ? _serviceSettings.IncludeHiddenLibraryFields : _serviceSettings.IncludeHiddenListFields;
            }

            // These three names are never skipped, even when hidden; the comparison is ordinal and
            // case-sensitive.
            if (field.InternalName.Equals("FileLeafRef") || field.InternalName.Equals("BdcIdentity") || field.InternalName.Equals("RecurrenceData"))
            {
                return false;
            }

            return (field.Hidden && !hiddenFieldsAllowed) || UsedProperty(field.InternalName);
        }

        private void InitializeK2ListSmoSPFields()
        {
            // Candidate fields come from K2List.GetValidK2ListFields instead of the client list's
            // fields.
            this.AddValidFields(K2List.GetValidK2ListFields(this._k2List).ToList());
            this.AddLinkToItemField();
            this.AddFolderField();
        }

        /// <summary>
        /// Applies the same rules as the Field overload, reading InternalName and Hidden through
        /// GetProperty.
        /// </summary>
        private bool IgnoreFieldCreation(K2Field field)
        {
            var hiddenFieldsAllowed = false;

            if (this._list != null)
            {
                hiddenFieldsAllowed = (this._list.BaseType == BaseType.DocumentLibrary) ? _serviceSettings.IncludeHiddenLibraryFields : _serviceSettings.IncludeHiddenListFields;
            }

            if (field.GetProperty<string>("InternalName").Equals("FileLeafRef") || field.GetProperty<string>("InternalName").Equals("BdcIdentity") || field.GetProperty<string>("InternalName").Equals("RecurrenceData"))
            {
                return false;
            }

            return (field.GetProperty<bool>("Hidden") && !hiddenFieldsAllowed) || UsedProperty(field.GetProperty<string>("InternalName"));
        }

        /// <summary>
        /// True for the listed internal names, which are skipped even when visible; matching is
        /// exact and case-sensitive, so LinkTitle matches but linktitle does not.
        /// </summary>
        private static bool UsedProperty(string internalName)
        {
            switch (internalName)
            {
                case "LinkTitleNoMenu":
                case "LinkTitle":
                case "DocIcon":
                case "Edit":
                case "LinkFilenameNoMenu":
                case "LinkFilename":
                case "FileSizeDisplay":
                case "ParentVersionString":
                case "ParentLeafName":
                case "SelectFilename":
                case "NameOrTitle":
                case "PreviewOnForm":
                case "_dlc_DocId":
                case "URLNoMenu":
                case "WorkspaceLink":
                    return true;
                default:
                    return false;
            }
        }
        #endregion
    }
}

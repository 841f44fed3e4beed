using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Plans
{
    /// <summary>
    /// Class to define the field retrievals for the Site JSON CSOM queries.  This is separate to the actual queries in case we need to easily change
    /// whether we are doing a full or partial site describe IN THE FUTURE
    /// </summary>
    public static class PropertyRetrievals
    {
        /// <summary>
        /// This method defines the CSOM queries for the Site describe.  This will do a FULL describe of the Site, including the webs, lists, and associated
        /// security information
        /// </summary>
        /// <param name="selectFields">The fields to get from the CSOM query</param>
        /// <param name="expandFields">The fields to expand on the CSOM query</param>
        public static void GetFullDescribeSiteRetrievals(out List<string> selectFields, out List<string> expandFields)
        {
            // Define the fields we want to retrieve
            List<string> returnSelectFields = new List<string>();

            // Webs
            returnSelectFields.Add(SharePointWeb.Id);
            // Title, Url and WebTemplate of the top-level web are selected without a prefix,
            // because they are read from the queried web itself.
            returnSelectFields.Add(SharePointWeb.Title);
            returnSelectFields.Add(SharePointWeb.Url);
            returnSelectFields.Add(SharePointWeb.WebTemplate);
            // Child web properties are addressed as "Webs/<property>" paths built from the same
            // constants as the top-level ones. For example, Webs and Title give "Webs/Title". They
            // only return data because Webs is also in the expand list below, so keep the two
            // lists in step when adding a child path.
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Webs, SharePointWeb.Id));
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Webs, SharePointWeb.Title));
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Webs, SharePointWeb.Url));
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Webs, SharePointWeb.WebTemplate));

            // Lists
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.Id));
            // Each list property is prefixed with the Lists collection. For example, Lists and
            // Title give "Lists/Title". It depends on Lists being in the expand list.
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.Title));
            // Created, BaseType and BaseTemplate are read for every list of the web. The full
            // describe covers all lists at once, not a single list.
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.Created));
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.BaseType));
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.BaseTemplate));
            // Hidden lists are still returned. Hidden is selected as a property, so any filtering
            // on it happens wherever these results are read.
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.Hidden));
            // AllowContentTypes and ContentTypesEnabled are both selected, so the two list-level
            // content type settings can be read separately.
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.AllowContentTypes));
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.ContentTypesEnabled));
            // The versioning, attachment, folder creation and moderation flags are the list
            // settings included in the full describe.
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.EnableVersioning));
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.EnableMinorVersions));
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.EnableAttachments));
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.EnableFolderCreation));
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.EnableModeration));

            // Fields
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.Fields));

            // List Content Types
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.ContentTypes));

            // List Content Type Schemas
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.SchemaXml));

            // Validation Stuffs
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.EntityTypeName));
            // EntityTypeName, ImageUrl and ParentWebUrl are grouped under validation in this
            // method's own section comment.
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.ImageUrl));
            returnSelectFields.Add(string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.ParentWebUrl));

            // Forms
            returnSelectFields.Add(string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.Forms, SharePointForm.Id));
            // Forms are selected by path here, but Lists/Forms is not in the expand list below,
            // unlike the other collections.
            returnSelectFields.Add(string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.Forms, SharePointForm.FormType));

            // Content Types
            returnSelectFields.Add(string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Id));
            // StringId is selected alongside Id, so each content type identifier is also available
            // as a plain string.
            returnSelectFields.Add(string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.StringId));
            returnSelectFields.Add(string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Name));
            returnSelectFields.Add(string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Hidden));
            returnSelectFields.Add(string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Fields));
            // This four-level path goes from the web through each list and each list content type
            // to each field's InternalName. It needs both Lists/ContentTypes and
            // Lists/ContentTypes/Fields in the expand list to come back populated.
            returnSelectFields.Add(string.Format("{0}/{1}/{2}/{3}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Fields,
                                                                    SharePointField.InternalName));
            returnSelectFields.Add(string.Format("{0}/{1}/{2}/{3}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Fields,
                                                                    SharePointField.Title));
            // MaxLength is selected per content type field, alongside TypeAsString and the flags
            // that follow. Unlike the partial describe, this path has no SchemaXml for fields.
            returnSelectFields.Add(string.Format("{0}/{1}/{2}/{3}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Fields,
                                                                    SharePointField.MaxLength));
            returnSelectFields.Add(string.Format("{0}/{1}/{2}/{3}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Fields,
                                                                    SharePointField.Hidden));
            returnSelectFields.Add(string.Format("{0}/{1}/{2}/{3}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Fields,
                                                                    SharePointField.TypeAsString));
            // IsRelationship, ReadOnlyField and Required are field-level flags, each under the
            // same Lists/ContentTypes/Fields prefix.
            returnSelectFields.Add(string.Format("{0}/{1}/{2}/{3}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Fields,
                                                                    SharePointField.IsRelationship));
            returnSelectFields.Add(string.Format("{0}/{1}/{2}/{3}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Fields,
                                                                    SharePointField.ReadOnlyField));
            returnSelectFields.Add(string.Format("{0}/{1}/{2}/{3}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Fields,
                                                                    SharePointField.Required));
            // ReadOnly here belongs to the content type itself, not to its fields. That is why it
            // has three segments, while the field properties above have four.
            returnSelectFields.Add(string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.ReadOnly));

            // Root Folders (includes subfolders)
            returnSelectFields.Add(string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.RootFolder, SharePointRootFolder.Name));
            // ServerRelativeUrl is requested alongside Name, so the root folder can be addressed
            // directly by later requests.
            returnSelectFields.Add(string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.RootFolder, SharePointRootFolder.ServerRelativeUrl));
            // ContentTypeOrder is read from the root folder, not from the list, so it must stay
            // under the RootFolder path.
            returnSelectFields.Add(string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.RootFolder, SharePointRootFolder.ContentTypeOrder));
            // Only the Name of each first-level subfolder is selected. Deeper folder levels are
            // not part of this retrieval.
            returnSelectFields.Add(string.Format("{0}/{1}/{2}/{3}", SharePointWeb.Lists, SharePointList.RootFolder, SharePointRootFolder.Folders,
                                                                    SharePointFolder.Name));

            // Define the fields we want to expand
            List<string> returnExpandFields = new List<string>
            {
                // Webs Branches
                SharePointWeb.Webs,

                // Lists Branches
                SharePointWeb.Lists,

                // List Fields
                string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.Fields),

                // Content Types
                string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.ContentTypes),
                string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.ContentTypes, SharePointContentType.Fields),

                // Root folder        
                string.Format("{0}/{1}", SharePointWeb.Lists, SharePointList.RootFolder),
                string.Format("{0}/{1}/{2}", SharePointWeb.Lists, SharePointList.RootFolder, SharePointRootFolder.Folders),
            };

            // Return our output variables
            selectFields = returnSelectFields;
            // Both lists are created fresh on every call. A caller can add to or change the
            // returned lists without affecting any later call.
            expandFields = returnExpandFields;
        }

        /// <summary>
        /// This method defines the REST queries for the List describe.  This will do a PARTIAL describe of the Site, including the webs, lists, and associated
        /// security information
        /// </summary>
        /// <param name="selectFields">The fields to get from the REST query</param>
        /// <param name="expandFields">The fields to expand on the REST query</param>
        public static void GetPartialDescribeListRESTRetrievals(out List<string> selectFields, out List<string> expandFields)
        {
            // Define the fields we want to retrieve
            List<string> returnSelectFields = new List<string>
            {
                SharePointList.Id,
                SharePointList.Title,
                SharePointList.Created,
                SharePointList.BaseTemplate,
                SharePointList.BaseType,
                SharePointList.Hidden,
                SharePointList.AllowContentTypes,
                SharePointList.ContentTypesEnabled,
                SharePointList.EnableVersioning,
                SharePointList.EnableMinorVersions,
                SharePointList.EnableAttachments,
                SharePointList.EnableFolderCreation,
                SharePointList.EnableModeration,
                SharePointList.Fields,
                SharePointList.Forms,
                SharePointList.ContentTypes,
                SharePointList.SchemaXml,
                SharePointList.EntityTypeName,
                SharePointList.ImageUrl,
                SharePointList.ParentWebUrl,

                // Forms
                string.Format(@"{0}/{1}", SharePointList.Forms, SharePointForm.Id),
                string.Format(@"{0}/{1}", SharePointList.Forms, SharePointForm.FormType),
                string.Format(@"{0}/{1}", SharePointList.Forms, SharePointContentType.StringId),

                // Content Types
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.Id),
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.StringId),
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.Name),
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.Hidden),
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.Fields),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.InternalName),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.Title),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.SchemaXml),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.MaxLength),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.Hidden),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.TypeAsString),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.IsRelationship),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.ReadOnlyField),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.Required),
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.ReadOnly),

                // We need to get the root folder and the name of the root folder because it will ALWAYS exist for a list.  We need this to get the security
                // (on the folder as well as all files within the folder) from the folder - in the situation where list item or file level security is disabled
                string.Format(@"{0}/{1}", SharePointList.RootFolder, SharePointRootFolder.Name),
                string.Format(@"{0}/{1}", SharePointList.RootFolder, SharePointRootFolder.ServerRelativeUrl),
                string.Format(@"{0}/{1}", SharePointList.RootFolder, SharePointRootFolder.ContentTypeOrder),
                string.Format(@"{0}/{1}/{2}", SharePointList.RootFolder, SharePointRootFolder.Folders, SharePointFolder.Name)
            };

            // Define the fields we want to expand
            List<string> returnExpandFields = new List<string>()
            {
                SharePointList.Fields,
                SharePointList.ContentTypes,
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.Fields),
                SharePointList.RootFolder,
                string.Format(@"{0}/{1}", SharePointList.RootFolder, SharePointRootFolder.Folders),
            };

            // Return our output variables
            selectFields = returnSelectFields;
            // New lists are returned on every call, so callers own the returned instances. In this
            // method the paths are relative to a single list, with no Lists prefix. For example,
            // "ContentTypes/Name" rather than "Lists/ContentTypes/Name".
            expandFields = returnExpandFields;
        }

        /// <summary>
        /// This method defines the REST queries for the List describe.  This will do a PARTIAL describe of the Site, including the webs, lists, and associated
        /// security information
        /// </summary>
        /// <param name="selectFields">The fields to get from the REST query</param>
        /// <param name="expandFields">The fields to expand on the REST query</param>
        public static void GetPartialDescribeListRESTRetrievalsWithoutFolders(out List<string> selectFields, out List<string> expandFields)
        {
            // Define the fields we want to retrieve
            List<string> returnSelectFields = new List<string>
            {
                SharePointList.Id,
                SharePointList.Title,
                SharePointList.Created,
                SharePointList.BaseTemplate,
                SharePointList.BaseType,
                SharePointList.Hidden,
                SharePointList.AllowContentTypes,
                SharePointList.ContentTypesEnabled,
                SharePointList.EnableVersioning,
                SharePointList.EnableMinorVersions,
                SharePointList.EnableAttachments,
                SharePointList.EnableFolderCreation,
                SharePointList.EnableModeration,
                SharePointList.Fields,
                SharePointList.ContentTypes,
                SharePointList.SchemaXml,
                SharePointList.EntityTypeName,
                SharePointList.ImageUrl,
                SharePointList.ParentWebUrl,

                // Content Types
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.Id),
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.StringId),
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.Name),
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.Hidden),
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.Fields),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.InternalName),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.Title),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.SchemaXml),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.MaxLength),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.Hidden),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.TypeAsString),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.IsRelationship),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.ReadOnlyField),
                string.Format(@"{0}/{1}/{2}", SharePointList.ContentTypes, SharePointContentType.Fields, SharePointField.Required),
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.ReadOnly),

                // We need to get the root folder and the name of the root folder because it will ALWAYS exist for a list.  We need this to get the security
                // (on the folder as well as all files within the folder) from the folder - in the situation where list item or file level security is disabled
                string.Format(@"{0}/{1}", SharePointList.RootFolder, SharePointRootFolder.Name),
                string.Format(@"{0}/{1}", SharePointList.RootFolder, SharePointRootFolder.ServerRelativeUrl),
                string.Format(@"{0}/{1}", SharePointList.RootFolder, SharePointRootFolder.ContentTypeOrder),
                string.Format(@"{0}/{1}/{2}", SharePointList.RootFolder, SharePointRootFolder.Folders, SharePointFolder.Name)
            };

            // Define the fields we want to expand
            List<string> returnExpandFields = new List<string>()
            {
                SharePointList.Fields,
                SharePointList.ContentTypes,
                string.Format(@"{0}/{1}", SharePointList.ContentTypes, SharePointContentType.Fields),
                SharePointList.RootFolder,
                string.Format(@"{0}", SharePointList.RootFolder),
            };

            // Return our output variables
            selectFields = returnSelectFields;
            // New lists are returned on every call. The select paths match the previous method,
            // except that the Forms entries are not requested here. The RootFolder name is given
            // twice in the expand list, while RootFolder/Folders is not in it.
            expandFields = returnExpandFields;
        }
    }
}

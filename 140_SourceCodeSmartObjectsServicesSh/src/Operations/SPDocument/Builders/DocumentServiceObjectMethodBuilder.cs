/*
 * Builds the SmartObject service method definitions for one SharePoint document library from the
 * library's field properties and its list-level settings. Create assembles a fixed core set of
 * read, write, file-operation and permission methods. It then appends version, minor-version and
 * approval methods only when the list's flags turn those features on. Each private builder picks
 * its inputs and returns from the shared field list, either by field name or by the field's
 * "typeasstring" service property, and adds predefined properties as well. The public static
 * filters decide which fields become writable or required inputs. One builder changes a field
 * object inside the shared list, so the order in which Create calls the builders matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders
{
    /// <summary>
    /// One instance describes one library. Every call to Create runs all builders again over the
    /// same field list and the same list settings, and returns a new list of Method objects each
    /// time.
    /// </summary>
    internal class DocumentServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        /// <summary>
        /// Holds one entry per library column. The filters below read each entry's service
        /// properties "typeasstring", "servicedefined", "readonly", "hidden" and "required". The
        /// constructor keeps the caller's list reference rather than a copy, so a change made to an
        /// element here, such as the SoType change in the upload builder, is also seen by the
        /// caller and by every builder that runs later.
        /// </summary>
        private IList<Property> _fieldServiceProperties;
        /// <summary>
        /// Supplies the boolean list settings (versioning, minor versions, moderation, content
        /// types enabled) and the list's content types. These settings decide which optional
        /// methods and which optional inputs appear.
        /// </summary>
        private IK2List _k2List;

        /// <summary>
        /// Stores both dependencies as given, with no null checks and no copying.
        /// </summary>
        internal DocumentServiceObjectMethodBuilder(IList<Property> fieldServiceProperties, IK2List k2List)
        {
            _fieldServiceProperties = fieldServiceProperties;
            _k2List = k2List;
        }

        /// <summary>
        /// Returns the core methods in the order listed, followed by any optional groups. For
        /// example, a list with versioning on, minor versions off and moderation on gets the core
        /// set, then the six version methods, then the two approval methods.
        /// </summary>
        public IList<Method> Create()
        {
            // UploadDocument is built thirteenth. It sets the FileLeafRef field's SoType to Image
            // on the shared list element. Any builder called after it that reads FileLeafRef from
            // the field list therefore sees that type, so moving entries before or after it can
            // change what they produce.
            var methods = new List<Method>
            {
                CreateGetDocumentMethod(),
                CreateGetDocumentByIdMethod(),
                CreateGetDocumentsMethod(),
                CreateGetDocumentsMetadataMethod(),
                CreateGetDocumentsMetadataWithoutLookupValuesMethod(),
                CreateGetDocumentsMetaDataForLookupMethod(),
                CreateGetDocumentsMetadataWithOptionsMethod(),
                CreateSaveDocumentMethod(),
                CreateGetDocumentMetadataMethod(),
                CreateGetDocumentMetadataWithoutLookupValues(),
                CreateGetDocumentMetadataByIdMethod(),
                CreateGetDocumentMetadataByIdWithoutLookupValuesMethod(),
                CreateUploadDocumentMethod(),
                CreateRenameDocumentMethod(),
                CreateRenameDocumentByIdMethod(),
                CreateUpdateDocumentMetadataMethod(),
                CreateUpdateDocumentMetadataByIdMethod(),
                CreateDeleteDocumentMethod(),
                CreateDeleteDocumentByIdMethod(),
                CreateRecycleDocumentMethod(),
                CreateRecycleDocumentByIdMethod(),
                CreateRestoreDocumentMethod(),
                CreateCheckInDocumentMethod(),
                CreateCheckInDocumentByIdMethod(),
                CreateCheckOutDocumentMethod(),
                CreateCheckOutDocumentByIdMethod(),
                CreateDiscardDocumentCheckOutMethod(),
                CreateDiscardDocumentCheckOutByIdMethod(),
                CreateCopyDocumentMethod(),
                CreateCopyDocumentByIdMethod(),
                CreateCopyDocumentFromMethod(),
                CreateMoveDocumentByIdMethod(),
                CreateMoveDocumentMethod(),
                CreateMoveDocumentFromMethod(),
                CreateGetSharePointTimeZoneMethod(),
                CreateAddGroupOrUserPermissionToDocumentByIdMethod(),
                CreateRemoveGroupOrUserPermissionFromDocumentByIdMethod(),
                CreateDeleteUniquePermissionFromDocumentByIdMethod(),
                CreateStopInheritingPermissionOnDocumentByIdMethod(),
                CreateGetDocumentsMetadataByViewMethod(),
                CreateGetPermissionOnDocumentByIdMethod()
            };

            // The version group is added only when versioning is on. The minor-version group is
            // nested inside this branch, so a list that reports minor versions on but versioning
            // off receives none of the minor-version methods.
            if (_k2List.GetProperty<bool>(SharePointList.EnableVersioning))
            {
                methods.Add(CreateGetVersionsMethod());
                methods.Add(CreateGetVersionMethod());
                methods.Add(CreateRestoreVersionMethod());
                methods.Add(CreateRestoreVersionByIdMethod());
                methods.Add(CreateDeleteVersionMethod());
                methods.Add(CreateDeleteAllVersionsMethod());

                // Adds check-in as minor or major, publish and unpublish in name and by-ID forms,
                // plus deleting minor versions and unpublishing a version. This group requires
                // both flags to be true.
                if (_k2List.GetProperty<bool>(SharePointList.EnableMinorVersions))
                {
                    methods.Add(CreateCheckInMinorVersionMethod());
                    methods.Add(CreateCheckInMinorVersionByIdMethod());
                    methods.Add(CreateCheckInMajorVersionMethod());
                    methods.Add(CreateCheckInMajorVersionByIdMethod());
                    methods.Add(CreatePublishDocumentMethod());
                    methods.Add(CreatePublishDocumentByIdMethod());
                    methods.Add(CreateUnPublishDocumentMethod());
                    methods.Add(CreateUnPublishDocumentByIdMethod());
                    methods.Add(CreateDeleteMinorVersionsMethod());
                    methods.Add(CreateUnpublishVersionMethod());
                }
            }

            // The approval methods depend only on moderation. They are added whatever the
            // versioning flags are, and they are appended after any version methods.
            if (_k2List.GetProperty<bool>(SharePointList.EnableModeration))
            {
                methods.Add(CreateApproveContentMethod());
                methods.Add(CreateApproveContentByIdMethod());
            }

            // The caller receives a plain mutable List, so adding or removing entries afterwards
            // affects only that caller's copy of the method list.
            return methods;
        }

        /// <summary>
        /// Reads one document located by file name, with the folder optional. It returns every
        /// field, including File- and Document-typed ones, which the metadata readers leave out,
        /// plus the site time zone.
        /// </summary>
        private Method CreateGetDocumentMethod()
        {
            var method = new Method("GetDocument")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetDocument }
            };
            // Dynamic parameters are added first, ahead of the field-based inputs, in the same way
            // as in most builders below.
            method.AddDynamicParameters();
            _fieldServiceProperties.AddPropertyToMethod(method, "LinkFilename", true, false);
            _fieldServiceProperties.AddPropertyToMethod(method, "Folder", false, false);
            // This input is optional. It lets the call proceed when the named document is not
            // found, rather than failing.
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingDocument, false);
            // Passes the whole field list unfiltered. That is the main difference from
            // GetDocumentMetadata, which removes the file-content fields.
            method.AddReturnProperties(_fieldServiceProperties);
            method.AddReturnProperty(PropertyDefinitions.SharePointTimeZone);
            return method;
        }

        /// <summary>
        /// Same shape as GetDocument, but the document is located by the ID field alone, with no
        /// folder input.
        /// </summary>
        private Method CreateGetDocumentByIdMethod()
        {
            var method = new Method("GetDocumentById")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetDocumentById }
            };
            method.AddDynamicParameters();
            _fieldServiceProperties.AddPropertyToMethod(method, "ID", true, false);
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingDocument, false);
            method.AddReturnProperties(_fieldServiceProperties);
            method.AddReturnProperty(PropertyDefinitions.SharePointTimeZone);
            return method;
        }

        /// <summary>
        /// List method. The optional RowLimit and Recursive inputs come before the filter inputs
        /// supplied by GetListMethodInputProperties. It returns every field unfiltered and does not
        /// add the time zone.
        /// </summary>
        private Method CreateGetDocumentsMethod()
        {
            var method = new Method("GetDocuments")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetDocuments }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.RowLimit, false);
            method.AddInputProperty(PropertyDefinitions.Recursive, false);
            method.AddInputProperties(GetListMethodInputProperties());
            method.AddReturnProperties(_fieldServiceProperties);
            return method;
        }

        /// <summary>
        /// Same inputs as GetDocuments, but the return set leaves out file-content fields.
        /// </summary>
        private Method CreateGetDocumentsMetadataMethod()
        {
            var method = new Method("GetDocumentsMetadata")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetDocumentsMetadata }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.RowLimit, false);
            method.AddInputProperty(PropertyDefinitions.Recursive, false);
            method.AddInputProperties(GetListMethodInputProperties());
            // Pairs each field with its "typeasstring" text and keeps only those that are not
            // "File". A field with no such value gets an empty string and is kept. Document-typed
            // fields are also kept here, unlike in the single-item metadata readers.
            var p = _fieldServiceProperties.Select(property => new
            {
                property,
                typeAsString = property.MetaData.ServiceProperties["typeasstring"] != null
                    ? property.MetaData.ServiceProperties["typeasstring"].ToString()
                    : string.Empty
            }).Where(f => !f.typeAsString.Equals("File")).Select(f => f.property).ToList();
            method.AddReturnProperties(p);
            return method;
        }

        /// <summary>
        /// Same inputs as GetDocuments. The returns come from GetReturnProperties(true), which
        /// keeps every field except FileLeafRef, including the lookup "_Value" fields.
        /// </summary>
        private Method CreateGetDocumentsMetadataWithOptionsMethod()
        {
            var method = new Method("GetDocumentsMetadataWithOptions")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetDocumentsMetadataWithOptions }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.RowLimit, false);
            method.AddInputProperty(PropertyDefinitions.Recursive, false);
            method.AddInputProperties(GetListMethodInputProperties());
            method.AddReturnProperties(GetReturnProperties(true));
            return method;
        }

        /// <summary>
        /// Takes only the list filter inputs. Unlike the other list readers it offers no RowLimit
        /// and no Recursive input.
        /// </summary>
        private Method CreateGetDocumentsMetadataWithoutLookupValuesMethod()
        {
            var method = new Method("GetDocumentsMetadataWithoutLookupValues")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetDocumentsMetadataWithoutLookupValues }
            };
            method.AddDynamicParameters();
            method.AddInputProperties(GetListMethodInputProperties());
            // Removes the ContentType filter input by name after the shared filter set has been
            // added. ContentTypeId, if GetListMethodInputProperties kept it, stays as an input.
            method.InputProperties.Remove("ContentType");
            // Drops File-typed fields and any field whose name ends in "_Value". EndsWith(string)
            // compares case-sensitively under the current culture, so "Author_Value" is dropped
            // while "Author_value" would be kept.
            var p = _fieldServiceProperties.Select(property => new
            {
                property,
                typeAsString = property.MetaData.ServiceProperties["typeasstring"] != null
                    ? property.MetaData.ServiceProperties["typeasstring"].ToString()
                    : string.Empty
            }).Where(f => !f.typeAsString.Equals("File") && !f.property.Name.EndsWith("_Value")).Select(f => f.property).ToList();
            method.AddReturnProperties(p);
            return method;
        }

        /// <summary>
        /// Serves lookup pickers. A required display-column name goes in, and each row returns the
        /// document's ID and the value of that column. Single throws InvalidOperationException when
        /// no field, or more than one field, is named "ID" ignoring case.
        /// </summary>
        private Method CreateGetDocumentsMetaDataForLookupMethod()
        {
            var method = new Method("GetDocumentsMetaDataForLookup")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetDocumentsMetadata + Resources.label_ForLookups }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.LookupDisplayColumn, true);
            method.AddReturnProperty(_fieldServiceProperties.Single(p => p.Name.Equals("ID", StringComparison.OrdinalIgnoreCase)));
            method.AddReturnProperty(PropertyDefinitions.LookupDisplayColumnValue);
            return method;
        }

        /// <summary>
        /// Writes a library document to a file location. It adds no dynamic parameters.
        /// FirstOrDefault yields null when the list has no LinkFilename field, and that value is
        /// passed on unchanged to AddInputProperty.
        /// </summary>
        private Method CreateSaveDocumentMethod()
        {
            var method = new Method("SaveDocument")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_SaveDocumentToFileLocation }
            };
            var linkFilenameProperty = _fieldServiceProperties.FirstOrDefault(p => p.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase));
            method.AddInputProperty(linkFilenameProperty, true);
            method.AddInputProperty(PropertyDefinitions.Folder, false);
            // FileLocation is required and CheckOutDocument is optional. Folder here is the
            // predefined definition rather than the library's own Folder field.
            method.AddInputProperty(PropertyDefinitions.FileLocation, true);
            method.AddInputProperty(PropertyDefinitions.CheckOutDocument, false);
            // The returns are LinkFilename and LinkToItem, matched ignoring case and added in the
            // order they appear in the field list.
            method.AddReturnProperties(_fieldServiceProperties.Where(p => p.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) || p.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase)));

            return method;
        }

        /// <summary>
        /// Single-document metadata read by file name. Both name tests ignore case and are separate
        /// ifs, so each field is checked against both names.
        /// </summary>
        private Method CreateGetDocumentMetadataMethod()
        {
            var method = new Method("GetDocumentMetadata")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.labe_GetDocumentMetadata }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }

            // Leaves out fields typed "File" or "Document", keeping all other columns. A field
            // with no "typeasstring" value counts as an empty string and is kept.
            var filteredResult = _fieldServiceProperties.Select(property => new
            {
                property,
                typeAsString = property.MetaData.ServiceProperties["typeasstring"] != null
                    ? property.MetaData.ServiceProperties["typeasstring"].ToString()
                    : string.Empty
            }).Where(f => !f.typeAsString.Equals("File") && !f.typeAsString.Equals("Document")).Select(f => f.property).ToList();

            method.AddReturnProperties(filteredResult);
            // The time zone is appended after the field returns.
            method.AddReturnProperty(PropertyDefinitions.SharePointTimeZone);
            return method;
        }

        /// <summary>
        /// Same inputs as GetDocumentMetadata. The only change is in the returns: fields whose
        /// names end in "_Value" are also removed.
        /// </summary>
        private Method CreateGetDocumentMetadataWithoutLookupValues()
        {
            var method = new Method("GetDocumentMetadataWithoutLookupValues")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetDocumentMetadataByNameWithoutValues }
            };
            method.AddDynamicParameters();
            // Inputs are chosen from the unfiltered list, so the "_Value" rule below affects only
            // the returns.
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }
            // Three exclusions apply together: File type, Document type, and a case-sensitive
            // "_Value" name suffix.
            var filteredResult = _fieldServiceProperties.Select(property => new
            {
                property,
                typeAsString = property.MetaData.ServiceProperties["typeasstring"] != null
                    ? property.MetaData.ServiceProperties["typeasstring"].ToString()
                    : string.Empty
            }).Where(f => !f.typeAsString.Equals("File") && !f.typeAsString.Equals("Document") && !f.property.Name.EndsWith("_Value")).Select(f => f.property).ToList();

            method.AddReturnProperties(filteredResult);
            method.AddReturnProperty(PropertyDefinitions.SharePointTimeZone);
            return method;
        }

        /// <summary>
        /// Reads metadata by ID in a single pass that chooses the input and the returns together.
        /// ID is matched case-sensitively here, so a field named "Id" would not become the input.
        /// </summary>
        private Method CreateGetDocumentMetadataByIdMethod()
        {
            var method = new Method("GetDocumentMetadataById")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.labe_GetDocumentMetadataById }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("ID"))
                {
                    method.AddInputProperty(property, true);
                }
                // The type text is computed for every field, ID included. The ID field is
                // therefore also returned, unless its type is File or Document.
                var typeAsString = property.MetaData.ServiceProperties["typeasstring"] != null
                    ? property.MetaData.ServiceProperties["typeasstring"].ToString()
                    : string.Empty;

                if (!typeAsString.Equals("File") && !typeAsString.Equals("Document"))
                {
                    method.AddReturnProperty(property);
                }
            }
            method.AddReturnProperty(PropertyDefinitions.SharePointTimeZone);
            return method;
        }

        /// <summary>
        /// Same shape as GetDocumentMetadataById, except that "_Value" fields are skipped first. A
        /// skipped field is considered neither as the input nor as a return.
        /// </summary>
        private Method CreateGetDocumentMetadataByIdWithoutLookupValuesMethod()
        {
            var method = new Method("GetDocumentMetadataByIdWithoutLookupValues")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetDocumentMetadataByIdWithoutValues }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                // The suffix test is case-sensitive and culture-aware, the same as in the list
                // variant.
                if (property.Name.EndsWith("_Value"))
                    continue;

                if (property.Name.Equals("ID"))
                {
                    method.AddInputProperty(property, true);
                }
                var typeAsString = property.MetaData.ServiceProperties["typeasstring"] != null
                    ? property.MetaData.ServiceProperties["typeasstring"].ToString()
                    : string.Empty;

                if (!typeAsString.Equals("File") && !typeAsString.Equals("Document"))
                {
                    method.AddReturnProperty(property);
                }
            }
            method.AddReturnProperty(PropertyDefinitions.SharePointTimeZone);
            return method;
        }

        /// <summary>
        /// Create-type method that uploads the file content. The content-type name is registered as
        /// a service property before the dynamic parameters are added.
        /// </summary>
        private Method CreateUploadDocumentMethod()
        {
            var method = new Method("UploadDocument")
            {
                Type = MethodType.Create,
                MetaData = { DisplayName = Resources.label_UploadDocument }
            };
            method.AddServiceProperty(ServicePropertyDefinitions.ContentTypeName);
            method.AddDynamicParameters();
            // The else-if chain gives each field at most one role. FileLeafRef is the content
            // input, and ID, LinkFilename and LinkToItem are returned after the upload.
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("FileLeafRef", StringComparison.OrdinalIgnoreCase))
                {
                    // This assignment changes the shared field object itself, not a copy. Builders
                    // called later in Create that read FileLeafRef from the list see SoType.Image.
                    property.SoType = SoType.Image;
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase) ||
                        property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) ||
                        property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }

            // Exactly one of the two option sets is offered. Versioned libraries get new-version
            // and comment inputs; unversioned ones get the overwrite flag.
            if (_k2List.GetProperty<bool>(SharePointList.EnableVersioning))
            {
                method.AddInputProperty(PropertyDefinitions.CreateNewVersion, false);
                method.AddInputProperty(PropertyDefinitions.VersionComments, false);
            }
            else
            {
                method.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument, false);
            }

            // No content type is passed in. GetInputProperties therefore keeps ContentType and
            // ContentTypeId when the list has content types enabled, and drops them otherwise.
            var inputProperties = GetInputProperties(_fieldServiceProperties, _k2List, null);
            method.AddInputProperties(inputProperties);

            // GetInputProperties does not exclude Folder by name. A writable, visible,
            // non-service-defined Folder field may therefore already be an input, and the name
            // check stops it from being added twice.
            if (!method.InputProperties.Contains(PropertyDefinitions.Folder.Name))
            {
                method.AddInputProperty(PropertyDefinitions.Folder, false);
            }
            // Both flags are optional and are added after all field inputs.
            method.AddInputProperty(PropertyDefinitions.IgnoreEmptyPayload, false);
            method.AddInputProperty(PropertyDefinitions.ContinueIfCheckedOut, false);

            // Required fields are computed only from the field inputs chosen above. FileLeafRef,
            // Folder and the option flags never become required through this call, and
            // GetRequiredProperties separately excludes FileLeafRef and LinkFilename by name.
            method.AddRequiredProperties(GetRequiredProperties(inputProperties));

            return method;
        }

        /// <summary>
        /// Renames a document located by name. NewName and LinkFilename are required, Folder is
        /// optional, and LinkToItem is returned so the caller gets the new link.
        /// </summary>
        private Method CreateRenameDocumentMethod()
        {
            var method = new Method("RenameDocument")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_RenameDocument }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.NewName, true);
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// By-ID rename. ID replaces the name and folder inputs, and the other inputs and returns
        /// stay the same.
        /// </summary>
        private Method CreateRenameDocumentByIdMethod()
        {
            var method = new Method("RenameDocumentById")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_RenameDocumentById }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.NewName, true);
            foreach (Property property in _fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// Updates metadata for a document located by file name. The loop runs before
        /// AddDynamicParameters, so LinkFilename is the first input and dynamic parameters follow
        /// it.
        /// </summary>
        private Method CreateUpdateDocumentMetadataMethod()
        {
            var method = new Method("UpdateDocumentMetadata")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_UpdateDocumentMetadata }
            };
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            method.AddDynamicParameters();
            // NewName is optional here, whereas the rename builders require it.
            method.AddInputProperty(PropertyDefinitions.NewName, false);
            // GetInputPropertiesForUpdates keeps LinkFilename even when it is service-defined. It
            // is removed on the next line because LinkFilename has already been added as the
            // required locator. Where is lazy, so the same filtered query feeds both the inputs
            // and the required set.
            var inputProperties = GetInputPropertiesForUpdates(_fieldServiceProperties, _k2List, null);
            inputProperties = inputProperties.Where(fp => !fp.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase));

            method.AddInputProperties(inputProperties);
            method.AddInputProperty(PropertyDefinitions.ContinueIfCheckedOut, false);
            // GetRequiredProperties also excludes LinkFilename and FileLeafRef by name and keeps
            // only required, non-read-only fields. For example, a required writable "Title" field
            // becomes required here.
            method.AddRequiredProperties(GetRequiredProperties(inputProperties));
            return method;
        }

        /// <summary>
        /// Updates metadata for a document located by ID. Unlike the by-name variant, the dynamic
        /// parameters are added after the ID input and no NewName input is offered.
        /// </summary>
        private Method CreateUpdateDocumentMetadataByIdMethod()
        {
            var method = new Method("UpdateDocumentMetadataById")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_UpdateDocumentMetaById }
            };
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            method.AddDynamicParameters();
            var inputProperties = GetInputPropertiesForUpdates(_fieldServiceProperties, _k2List, null);
            // Only Folder is removed here. LinkFilename stays as an editable optional input,
            // because GetRequiredProperties never returns it and so it is never marked required.
            inputProperties = inputProperties.Where(fp => !fp.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase));
            method.AddInputProperties(inputProperties);
            method.AddInputProperty(PropertyDefinitions.ContinueIfCheckedOut, false);
            method.AddRequiredProperties(GetRequiredProperties(inputProperties));
            return method;
        }

        /// <summary>
        /// Deletes by ID. The ID field is fetched with GetPropertyByName. Both flags are optional:
        /// one tolerates a missing document, the other allows deleting a checked-out one.
        /// </summary>
        private Method CreateDeleteDocumentByIdMethod()
        {
            var method = new Method("DeleteDocumentById")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Resources.label_DeleteDocumentById }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("ID"), true);
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingDocument, false);
            method.AddInputProperty(PropertyDefinitions.DeleteCheckedOutDocument, false);
            return method;
        }

        /// <summary>
        /// Delete by name. Unlike most builders, the LinkFilename and Folder tests here are
        /// case-sensitive, so a field named "linkfilename" would not be picked up.
        /// </summary>
        private Method CreateDeleteDocumentMethod()
        {
            var method = new Method("DeleteDocument")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Resources.label_DeleteDocument }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename"))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder"))
                {
                    method.AddInputProperty(property, false);
                }
            }
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingDocument, false);
            method.AddInputProperty(PropertyDefinitions.DeleteCheckedOutDocument, false);
            return method;
        }

        /// <summary>
        /// Execute-type method that moves a document to the recycle bin. It returns
        /// RecycleBinItemId, the same definition that RestoreDocument requires as input, so a
        /// caller can pass one result straight into the other.
        /// </summary>
        private Method CreateRecycleDocumentMethod()
        {
            var method = new Method("RecycleDocument")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_RecycleDocument }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingDocument, false);
            method.AddInputProperty(PropertyDefinitions.DeleteCheckedOutDocument, false);
            method.AddReturnProperty(PropertyDefinitions.RecycleBinItemId);
            return method;
        }

        /// <summary>
        /// By-ID variant of RecycleDocument, with the same flags and the same recycle-bin return.
        /// </summary>
        private Method CreateRecycleDocumentByIdMethod()
        {
            var method = new Method("RecycleDocumentById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_RecycleDocumentById }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("ID"), true);
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingDocument, false);
            method.AddInputProperty(PropertyDefinitions.DeleteCheckedOutDocument, false);
            method.AddReturnProperty(PropertyDefinitions.RecycleBinItemId);
            return method;
        }
        /// <summary>
        /// Restores from the recycle bin using only the item ID returned by the recycle methods. It
        /// has no document or folder input.
        /// </summary>
        private Method CreateRestoreDocumentMethod()
        {
            var method = new Method("RestoreDocument")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_RestoreRecycleBinDocument }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.RecycleBinItemId, true);
            return method;
        }

        /// <summary>
        /// Added only when minor versions are enabled. It adds no dynamic parameters, takes an
        /// optional check-in comment, and offers three optional flags that are added after the
        /// field inputs.
        /// </summary>
        private Method CreateCheckInMinorVersionMethod()
        {
            var method = new Method("CheckinMinorVersion")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_CheckInMinorVersionDraft }
            };
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("_CheckinComment", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            method.AddInputProperty(PropertyDefinitions.OverwriteMinorVersion, false);
            method.AddInputProperty(PropertyDefinitions.RetainCheckout, false);
            method.AddInputProperty(PropertyDefinitions.UseCheckedInVersion, false);
            return method;
        }

        /// <summary>
        /// By-ID form. It fetches ID and LinkToItem directly by name. Unlike the other by-ID
        /// check-in builders it has no check-in comment input.
        /// </summary>
        private Method CreateCheckInMinorVersionByIdMethod()
        {
            var method = new Method("CheckinMinorVersionById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_CheckInMinorVersionDraftById }
            };
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("ID"), true);
            method.AddInputProperty(PropertyDefinitions.OverwriteMinorVersion, false);
            method.AddInputProperty(PropertyDefinitions.RetainCheckout, false);
            method.AddInputProperty(PropertyDefinitions.UseCheckedInVersion, false);
            method.AddReturnProperty(_fieldServiceProperties.GetPropertyByName("LinkToItem"));
            return method;
        }

        /// <summary>
        /// Lists the rows of a named view, with ViewTitle required. It takes no row limit and none
        /// of the list filter inputs. It returns all fields except File- and Document-typed ones.
        /// </summary>
        private Method CreateGetDocumentsMetadataByViewMethod()
        {
            var method = new Method("GetDocumentsMetadataByView")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetDocumentsMetadataByView }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.ViewTitle, true);
            var p = _fieldServiceProperties.Select(property => new
            {
                property,
                typeAsString = property.MetaData.ServiceProperties["typeasstring"] != null
                    ? property.MetaData.ServiceProperties["typeasstring"].ToString()
                    : string.Empty
            }).Where(f => !f.typeAsString.Equals("File") && !f.typeAsString.Equals("Document")).Select(f => f.property).ToList();
            method.AddReturnProperties(p);
            return method;
        }

        /// <summary>
        /// Major check-in. UseCheckedInVersion is added before the field inputs. The
        /// "_CheckinComment" test is case-sensitive, while LinkFilename, Folder and LinkToItem
        /// ignore case.
        /// </summary>
        private Method CreateCheckInMajorVersionMethod()
        {
            var operation = new Method("CheckinMajorVersion")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_CheckInMajorVersionPublish }
            };
            operation.AddInputProperty(PropertyDefinitions.UseCheckedInVersion, false);
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    operation.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase) || property.Name.Equals("_CheckinComment"))
                {
                    operation.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    operation.AddReturnProperty(property);
                }
            }
            return operation;
        }

        /// <summary>
        /// By-ID major check-in. It takes the same flag and optional comment, with ID in place of
        /// name and folder.
        /// </summary>
        private Method CreateCheckInMajorVersionByIdMethod()
        {
            var method = new Method("CheckinMajorVersionById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_CheckInMajorVersionPublishById }
            };
            method.AddInputProperty(PropertyDefinitions.UseCheckedInVersion, false);
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("_CheckinComment"))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// Check-in that is always built. It reads EnableMinorVersions on its own, without
        /// EnableVersioning, so the two minor-version flags can appear even on a list whose
        /// versioning flag is off.
        /// </summary>
        private Method CreateCheckInDocumentMethod()
        {
            var method = new Method("CheckinDocument")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_CheckInDocument }
            };
        
            if (_k2List.GetProperty<bool>(SharePointList.EnableMinorVersions))
            {
                method.AddInputProperty(PropertyDefinitions.OverwriteMinorVersion, false);
                method.AddInputProperty(PropertyDefinitions.CheckInMinorVersion, false);
            }

            // Dynamic parameters come after the minor-version flags, so those flags appear first
            // when present.
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("_CheckinComment") ||
                         property.Name.Equals("Folder"))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            method.AddInputProperty(PropertyDefinitions.UseCheckedInVersion, false);
            method.AddInputProperty(PropertyDefinitions.RetainCheckout, false);
            return method;
        }

        /// <summary>
        /// By-ID check-in. It applies the same minor-version rule and takes an optional comment.
        /// RetainCheckout is added before UseCheckedInVersion, the reverse of the by-name order.
        /// </summary>
        private Method CreateCheckInDocumentByIdMethod()
        {
            var method = new Method("CheckinDocumentById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_CheckInDocumentById }
            };

            if (_k2List.GetProperty<bool>(SharePointList.EnableMinorVersions))
            {
                method.AddInputProperty(PropertyDefinitions.OverwriteMinorVersion, false);
                method.AddInputProperty(PropertyDefinitions.CheckInMinorVersion, false);
            }

            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("_CheckinComment"))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            method.AddInputProperty(PropertyDefinitions.RetainCheckout, false);
            method.AddInputProperty(PropertyDefinitions.UseCheckedInVersion, false);
            return method;
        }

        /// <summary>
        /// Checks out a document by name. Folder is matched case-sensitively here. The
        /// UseCheckedOutVersion flag is added after the field inputs.
        /// </summary>
        private Method CreateCheckOutDocumentMethod()
        {
            var method = new Method("CheckoutDocument")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_CheckOutDocument }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder"))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            method.AddInputProperty(PropertyDefinitions.UseCheckedOutVersion, false);
            return method;
        }

        /// <summary>
        /// By-ID checkout. The flag is added before the dynamic parameters and the ID input, so it
        /// leads the input order.
        /// </summary>
        private Method CreateCheckOutDocumentByIdMethod()
        {
            var method = new Method("CheckoutDocumentById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_CheckOutDocumentById }
            };
            method.AddInputProperty(PropertyDefinitions.UseCheckedOutVersion, false);
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// Discards a checkout. The document is located by name, LinkToItem is returned, and
        /// UseCheckedInVersion is an optional flag.
        /// </summary>
        private Method CreateDiscardDocumentCheckOutMethod()
        {
            var method = new Method("DiscardDocumentCheckOut")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_DiscardDocumentCheckOut }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            method.AddInputProperty(PropertyDefinitions.UseCheckedInVersion, false);
            return method;
        }

        /// <summary>
        /// By-ID discard, mirroring the by-name shape.
        /// </summary>
        private Method CreateDiscardDocumentCheckOutByIdMethod()
        {
            var method = new Method("DiscardDocumentCheckOutById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_DiscardDocumentCheckOutById }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            method.AddInputProperty(PropertyDefinitions.UseCheckedInVersion, false);
            return method;
        }

        /// <summary>
        /// Publishes a major version. It is built only when minor versions are enabled and adds no
        /// dynamic parameters. It takes an optional folder and comment.
        /// </summary>
        private Method CreatePublishDocumentMethod()
        {
            var method = new Method("PublishDocument")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_PublishDocument }
            };
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase) || property.Name.Equals("_CheckinComment", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// By-ID publish, with an optional comment matched ignoring case.
        /// </summary>
        private Method CreatePublishDocumentByIdMethod()
        {
            var method = new Method("PublishDocumentById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_PublishDocumentById }
            };
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("_CheckinComment", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// Unpublishes by name. It has no comment input and no dynamic parameters.
        /// </summary>
        private Method CreateUnPublishDocumentMethod()
        {
            var method = new Method("UnPublishDocument")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_UnPublishDocument }
            };
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// By-ID unpublish.
        /// </summary>
        private Method CreateUnPublishDocumentByIdMethod()
        {
            var method = new Method("UnPublishDocumentById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_UnPublishDocumentById }
            };
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// Approves or rejects content, and is built only when moderation is on. LinkFilename and
        /// the moderation status are both required inputs and registered required properties. The
        /// comments and the folder are optional.
        /// </summary>
        private Method CreateApproveContentMethod()
        {
            var method = new Method("ApproveContent")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_ApproveContent }
            };
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("_ModerationComments", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) ||
                         property.Name.Equals("_ModerationStatus", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                    // Marking the property required as well as adding it as a required input puts
                    // the moderation status in the method's required set, which the SmartObject
                    // layer checks before execution.
                    method.AddRequiredProperty(property);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// By-ID approval. ID and the moderation status are required, and there is no folder input.
        /// </summary>
        private Method CreateApproveContentByIdMethod()
        {
            var method = new Method("ApproveContentById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_ApproveContentById }
            };
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("_ModerationComments", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase) ||
                         property.Name.Equals("_ModerationStatus", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                    method.AddRequiredProperty(property);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// Copies a document to another site and library. The destination site and library are
        /// required, while the destination folder and the overwrite flag are optional. LinkFilename
        /// serves as both the source locator and a return value.
        /// </summary>
        private Method CreateCopyDocumentMethod()
        {
            var method = new Method("CopyDocument")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_CopyDocument }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.DestinationSiteUrl, true);
            method.AddInputProperty(PropertyDefinitions.DestinationLibraryTitle, true);
            method.AddInputProperty(PropertyDefinitions.DestinationFolderPath, false);
            method.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument, false);
            // For each field, LinkFilename becomes both a required input and a return, Folder
            // becomes an optional input, and LinkToItem becomes a return. All other fields are
            // ignored.
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                    method.AddReturnProperty(property);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else
                {
                    if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                    {
                        method.AddReturnProperty(property);
                    }
                }
            }

            return method;
        }

        /// <summary>
        /// By-ID copy with the same destination inputs. LinkFilename is only returned here, since
        /// ID locates the source.
        /// </summary>
        private Method CreateCopyDocumentByIdMethod()
        {
            var method = new Method("CopyDocumentById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_CopyDocumentById }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.DestinationSiteUrl, true);
            method.AddInputProperty(PropertyDefinitions.DestinationLibraryTitle, true);
            method.AddInputProperty(PropertyDefinitions.DestinationFolderPath, false);
            method.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument, false);
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else
                {
                    // Two separate ifs sit inside the else branch. A field cannot match both
                    // names, so each field gets at most one return entry.
                    if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                    {
                        method.AddReturnProperty(property);
                    }

                    if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                    {
                        method.AddReturnProperty(property);
                    }
                }
            }

            return method;
        }

        /// <summary>
        /// Pull-style copy. The source site and library are required and the source folder is
        /// optional. The document name and folder refer to this library, with LinkFilename both
        /// input and return.
        /// </summary>
        private Method CreateCopyDocumentFromMethod()
        {
            var method = new Method("CopyDocumentFrom")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_CopyDocumentFrom }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.SourceSiteUrl, true);
            method.AddInputProperty(PropertyDefinitions.SourceLibraryTitle, true);
            method.AddInputProperty(PropertyDefinitions.SourceFolderPath, false);
            method.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument, false);
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                    method.AddReturnProperty(property);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// Moves a document by ID to another site and library. It uses the same inputs and returns
        /// as CopyDocumentById.
        /// </summary>
        private Method CreateMoveDocumentByIdMethod()
        {
            var method = new Method("MoveDocumentById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_MoveDocumentById }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.DestinationSiteUrl, true);
            method.AddInputProperty(PropertyDefinitions.DestinationLibraryTitle, true);
            method.AddInputProperty(PropertyDefinitions.DestinationFolderPath, false);
            method.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument, false);
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else
                {
                    if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                    {
                        method.AddReturnProperty(property);
                    }

                    if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                    {
                        method.AddReturnProperty(property);
                    }
                }
            }

            return method;
        }

        /// <summary>
        /// Move by name. Setting the display name after the initializer has the same effect as the
        /// initializer form used elsewhere.
        /// </summary>
        private Method CreateMoveDocumentMethod()
        {
            var method = new Method("MoveDocument")
            { Type = MethodType.Execute };
            method.MetaData.DisplayName = Resources.label_MoveDocument;
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.DestinationSiteUrl, true);
            method.AddInputProperty(PropertyDefinitions.DestinationLibraryTitle, true);
            method.AddInputProperty(PropertyDefinitions.DestinationFolderPath, false);
            method.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument, false);
            // The field roles are the same as in CopyDocument: LinkFilename is both input and
            // return, Folder is an optional input, and LinkToItem is returned.
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                    method.AddReturnProperty(property);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// Pull-style move, mirroring CopyDocumentFrom.
        /// </summary>
        private Method CreateMoveDocumentFromMethod()
        {
            var method = new Method("MoveDocumentFrom")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_MoveDocumentFrom }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.SourceSiteUrl, true);
            method.AddInputProperty(PropertyDefinitions.SourceLibraryTitle, true);
            method.AddInputProperty(PropertyDefinitions.SourceFolderPath, false);
            method.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument, false);
            foreach (Property property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                    method.AddReturnProperty(property);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                else if (property.Name.Equals("LinkToItem", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// Returns only the site time zone. It takes no inputs beyond the dynamic parameters.
        /// </summary>
        private Method CreateGetSharePointTimeZoneMethod()
        {
            var method = new Method("GetSharePointTimeZone")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetSharePointTimeZone }
            };
            method.AddDynamicParameters();
            method.AddReturnProperty(PropertyDefinitions.SharePointTimeZone);
            return method;
        }

        /// <summary>
        /// Grants a permission level to users or groups on a document located by ID. All three
        /// inputs are required.
        /// </summary>
        private Method CreateAddGroupOrUserPermissionToDocumentByIdMethod()
        {
            var method = new Method("AddGroupOrUserPermissionToDocumentById")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_AddUserOrGroupPermissionToDocumentById }

            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.PermissionLevel, true);
            method.AddInputProperty(PropertyDefinitions.UsersAndGroups, true);
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("ID"), true);
           
            return method;
        }

        /// <summary>
        /// Removes the given users or groups from the document's permissions. It needs only the
        /// principals and the ID.
        /// </summary>
        private Method CreateRemoveGroupOrUserPermissionFromDocumentByIdMethod()
        {
            var method = new Method("RemoveGroupOrUserPermissionFromDocumentById")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_RemoveGroupOrUserPermissionFromDocumentById }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(PropertyDefinitions.UsersAndGroups, true);
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("ID"), true);
            return method;
        }

        /// <summary>
        /// Needs only the document ID.
        /// </summary>
        private Method CreateDeleteUniquePermissionFromDocumentByIdMethod()
        {
            var method = new Method("DeleteUniquePermissionFromDocumentById")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_DeleteUniquePermissionFromDocumentById }

            };
            method.AddDynamicParameters();
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("ID"), true);
          
            return method;
        }

        /// <summary>
        /// Needs only the document ID.
        /// </summary>
        private Method CreateStopInheritingPermissionOnDocumentByIdMethod()
        {
            var method = new Method("StopInheritingPermissionOnDocumentById")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_StopInheritingPermissionOnDocumentById }
            };
            method.AddDynamicParameters();  
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("ID"), true);
            return method;
        }

        /// <summary>
        /// List method that returns one row per principal, giving display forms of the user or
        /// group and the permission level for the document with the given ID.
        /// </summary>
        private Method CreateGetPermissionOnDocumentByIdMethod()
        {
            var method = new Method("GetPermissionsOnDocumentById")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetPermissionsOnDocumentById }

            };
            method.AddDynamicParameters();
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("ID"), true);
            method.AddReturnProperty(PropertyDefinitions.UsersAndGroupsDisplay);
            method.AddReturnProperty(PropertyDefinitions.PermissionLevelDisplay);
            return method;
        }

        /// <summary>
        /// Builds the filter inputs shared by the list readers. ContentType and ContentTypeId are
        /// left out only when content types are enabled and the list actually has at least one
        /// content type; otherwise the full field list is the starting point.
        /// </summary>
        private IEnumerable<Property> GetListMethodInputProperties()
        {
            IEnumerable<Property> properties;
            if (_k2List.GetProperty<bool>(SharePointList.ContentTypesEnabled) && _k2List.ContentTypes.Count > 0)
            {
                properties = _fieldServiceProperties.Where(fps => !StringComparer.OrdinalIgnoreCase.Equals(fps.Name, "ContentType") &&
                    !StringComparer.OrdinalIgnoreCase.Equals(fps.Name, "ContentTypeId"));
            }
            else
            {
                properties = _fieldServiceProperties;
            }

            // Casting "servicedefined" to bool unboxes it, so every field must carry a boolean
            // there; a null value throws NullReferenceException. The filter drops
            // "_CheckinComment" and "LinkToItem" by exact name, drops File-typed fields, and drops
            // Lookup, User and TaxonomyFieldType fields only when they are service-defined. A
            // user-created lookup column passes.
            var p = properties.Select(property => new
            {
                property,
                serviceDefined = (bool)property.MetaData.ServiceProperties["servicedefined"]
            })
            .Select(f => new
            {
                f,
                typeAsString = f.property.MetaData.ServiceProperties["typeasstring"] != null
                    ? f.property.MetaData.ServiceProperties["typeasstring"].ToString()
                    : string.Empty
            }).Where(f => !f.f.property.Name.Equals("_CheckinComment") &&
                          !f.f.property.Name.Equals("LinkToItem") &&
                          !f.typeAsString.Equals("File") &&
                          (!(f.typeAsString.Equals("Lookup") && f.f.serviceDefined)) &&
                          (!(f.typeAsString.Equals("User") && f.f.serviceDefined)) &&
                          (!(f.typeAsString.Equals("TaxonomyFieldType") && f.f.serviceDefined)))
                          .Select(f => f.f.property).ToList();

            // The second pass removes names ending in "_Value", ignoring case, but only for
            // service-defined fields. For example, a service-defined "Editor_Value" is removed,
            // while a user field named "Price_Value" with servicedefined false stays.
            p = p.Select(f => new { property = f, serviceDefined = (bool)f.MetaData.ServiceProperties["servicedefined"] }).
                Where(f => !f.property.Name.EndsWith("_Value", StringComparison.OrdinalIgnoreCase) || !f.serviceDefined)
                .Select(f => f.property)?.ToList();

            return p;
        }

        /// <summary>
        /// Reads one version of a document. LinkFilename and the version string are required inputs
        /// and Folder is optional. The three ifs are independent, so LinkFilename and
        /// "_UIVersionString" each become both an input and a return.
        /// </summary>
        private Method CreateGetVersionMethod()
        {
            var method = new Method("GetVersion")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetVersion }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) || property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }

                if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }

                // Returns exactly the matching version-describing fields: version string, file
                // name, modified time, editor and its "_Value" form, and check-in comment. Fields
                // absent from the list are simply not added.
                if (property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("Modified", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("Editor", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("Editor_Value", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_CheckinComment", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// Lists all versions of one document, so only the file name and folder are inputs. Each
        /// row returns the same six fields as GetVersion.
        /// </summary>
        private Method CreateGetVersionsMethod()
        {
            var method = new Method("GetVersions")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetVersions }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }

                if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
                if (property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("Modified", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("Editor", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("Editor_Value", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_CheckinComment", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddReturnProperty(property);
                }
            }
            return method;
        }

        /// <summary>
        /// Restores a named version. The file name and version string are required, and Folder is
        /// optional.
        /// </summary>
        private Method CreateRestoreVersionMethod()
        {
            var method = new Method("RestoreVersion")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_RestoreVersion }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }

            return method;
        }

        /// <summary>
        /// By-ID restore. ID is added first by direct lookup, then the loop adds the version string
        /// as the second required input.
        /// </summary>
        private Method CreateRestoreVersionByIdMethod()
        {
            var method = new Method("RestoreVersionById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_RestoreVersionByID }
            };
            method.AddDynamicParameters();
            method.AddInputProperty(_fieldServiceProperties.GetPropertyByName("ID"), true);
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
            }
            return method;
        }

        /// <summary>
        /// Deletes one version named by file name and version string.
        /// </summary>
        private Method CreateDeleteVersionMethod()
        {
            var method = new Method("DeleteVersion")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Resources.label_DeleteVersion }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }
            return method;
        }

        /// <summary>
        /// Deletes all minor versions of a document. It needs only the name and optional folder and
        /// adds no dynamic parameters.
        /// </summary>
        private Method CreateDeleteMinorVersionsMethod()
        {
            var method = new Method("DeleteMinorVersions")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Resources.label_DeleteMinorVersions }
            };
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }
            return method;
        }
        /// <summary>
        /// Unpublishes a specific version. It has the same inputs as DeleteVersion but no dynamic
        /// parameters.
        /// </summary>
        private Method CreateUnpublishVersionMethod()
        {
            var method = new Method("UnpublishVersion")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_UnpublishVersion }
            };
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) ||
                    property.Name.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }
            return method;
        }

        /// <summary>
        /// Deletes every version of the document located by name and folder.
        /// </summary>
        private Method CreateDeleteAllVersionsMethod()
        {
            var method = new Method("DeleteAllVersions")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Resources.label_DeleteAllVersions }
            };
            method.AddDynamicParameters();
            foreach (var property in _fieldServiceProperties)
            {
                if (property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, true);
                }
                else if (property.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    method.AddInputProperty(property, false);
                }
            }
            return method;
        }

        /// <summary>
        /// Returns lazy queries over the shared field list. Both branches drop FileLeafRef ignoring
        /// case; false also drops case-sensitive "_Value" names. Because evaluation is deferred,
        /// the result reflects the list's contents at the time it is enumerated.
        /// </summary>
        private IEnumerable<Property> GetReturnProperties(bool includeLookupValues)
        {
            if (includeLookupValues)
                return _fieldServiceProperties.Where(fsp => (!StringComparer.OrdinalIgnoreCase.Equals(fsp.Name, "FileLeafRef")));
            else
                return _fieldServiceProperties.Where(fsp => (!StringComparer.OrdinalIgnoreCase.Equals(fsp.Name, "FileLeafRef") && !fsp.Name.EndsWith("_Value")));
        }

        /// <summary>
        /// Chooses the writable fields offered as inputs when creating a document. It reads
        /// "readonly", "hidden" and "servicedefined" through GetServicePropertyValue, passing false
        /// as the fallback argument.
        /// </summary>
        public static IEnumerable<Property> GetInputProperties(IEnumerable<Property> fieldServiceProperties, IK2List k2List, IK2ContentType k2ContentType)
        {
            // The && operators bind tighter than ||, so ContentTypeId passes whatever its flags
            // are. Every other field must be not read-only, not hidden and not service-defined,
            // and must not be one of the listed system names, compared case-sensitively. For
            // example, a read-only, hidden ContentTypeId passes, while a writable "ID" does not.
            IList<Property> p = fieldServiceProperties.Select(property => new
            {
                property,
                readOnly = property.MetaData.ServiceProperties.GetServicePropertyValue("readonly", false)
            }).Select(f => new
            {
                f,
                hidden = f.property.MetaData.ServiceProperties.GetServicePropertyValue("hidden", false)
            }).Select(f => new
            {
                f,
                serviceDefined = f.f.property.MetaData.ServiceProperties.GetServicePropertyValue("servicedefined", false)
            }).Where(f => f.f.f.property.Name.Equals("ContentTypeId") ||
                            !(f.f.f.readOnly) &&
                            !(f.f.hidden) &&
                            !(f.serviceDefined) &&
                            !f.f.f.property.Name.Equals("ID") &&
                            !f.f.f.property.Name.Equals("FileLeafRef") &&
                            !f.f.f.property.Name.Equals("LinkToItem") &&
                            !f.f.f.property.Name.Equals("LinkFilename") &&
                            !f.f.f.property.Name.Equals("ImageSize") &&
                            !f.f.f.property.Name.Equals("FileType") &&
                            !f.f.f.property.Name.Equals("ThumbnailOnForm"))
                            .Select(f => f.f.f.property).ToList();

            // When a specific content type is given, the list is narrowed further by the
            // FilterNonContentTypeSpecificProperties extension.
            if (k2ContentType != null)
            {
                p = p.FilterNonContentTypeSpecificProperties(k2ContentType, true);
            }

            // ContentType and ContentTypeId are dropped whenever a content type is given or
            // content types are disabled. They survive only when no content type is passed and
            // content types are enabled, which is the case UploadDocument relies on.
            bool contentTypesEnabled = k2List.GetProperty<bool>(SharePointList.ContentTypesEnabled);
            if (k2ContentType != null || !contentTypesEnabled)
            {
                p = p.Where(property => !property.Name.Equals("ContentType") &&
                                        !property.Name.Equals("ContentTypeId")).ToList();
            }
            return p;
        }

        /// <summary>
        /// Chooses the inputs for metadata updates. Unlike GetInputProperties, it also excludes
        /// Document-typed fields. It also allows a service-defined field when it is LinkFilename or
        /// Folder, as long as that field is not read-only or hidden.
        /// </summary>
        public static IEnumerable<Property> GetInputPropertiesForUpdates(IEnumerable<Property> fieldServiceProperties, IK2List k2List, IK2ContentType k2ContentType)
        {
            // ContentTypeId again bypasses every other test through || precedence. The
            // service-defined test is parenthesised, so a writable service-defined "Folder"
            // passes, while a writable service-defined "Author" is rejected.
            IList<Property> p = fieldServiceProperties.Select(property => new
            {
                property,
                readOnly = property.MetaData.ServiceProperties.GetServicePropertyValue("readonly", false)
            }).Select(f => new
            {
                f,
                hidden = f.property.MetaData.ServiceProperties.GetServicePropertyValue("hidden", false)
            }).Select(f => new
            {
                f,
                serviceDefined = f.f.property.MetaData.ServiceProperties.GetServicePropertyValue("servicedefined", false)
            }).Select(f => new
            {
                f,
                typeAsString = f.f.f.property.MetaData.ServiceProperties.GetServicePropertyValue("typeasstring", string.Empty)
            }).Where(f => f.f.f.f.property.Name.Equals("ContentTypeId") ||
                            !(f.f.f.f.readOnly) &&
                            !(f.f.f.hidden) &&
                            !(f.typeAsString.Equals("Document")) &&
                            !f.f.f.f.property.Name.Equals("ID") &&
                            !f.f.f.f.property.Name.Equals("LinkToItem") &&
                            !f.f.f.f.property.Name.Equals("ImageSize") &&
                            !f.f.f.f.property.Name.Equals("FileLeafRef") &&
                            !f.f.f.f.property.Name.Equals("FileType") &&
                            !f.f.f.f.property.Name.Equals("ThumbnailOnForm") &&
                            !f.f.f.f.property.Name.Equals("FileLeafRef") &&
                            (!(f.f.serviceDefined) || f.f.f.f.property.Name.Equals("LinkFilename") || f.f.f.f.property.Name.Equals("Folder"))
                          )
                            .Select(f => f.f.f.f.property).ToList();

            // This step applies the same content-type narrowing as in GetInputProperties.
            if (k2ContentType != null)
            {
                p = p.FilterNonContentTypeSpecificProperties(k2ContentType, true);
            }

            bool contentTypesEnabled = k2List.GetProperty<bool>(SharePointList.ContentTypesEnabled);
            // This step applies the same ContentType and ContentTypeId rule as GetInputProperties:
            // the two fields remain only when no content type is given and content types are
            // enabled.
            if (k2ContentType != null || contentTypesEnabled == false)
            {
                p = p.Where(property => !property.Name.Equals("ContentType") &&
                                        !property.Name.Equals("ContentTypeId")).ToList();
            }

            return p;
        }

        /// <summary>
        /// Returns the fields that must be supplied: those marked required and not read-only,
        /// excluding FileLeafRef and LinkFilename, compared ignoring case. Both flags are unboxed
        /// with casts, so each field needs boolean "required" and "readonly" values; a null value
        /// throws NullReferenceException.
        /// </summary>
        public static IEnumerable<Property> GetRequiredProperties (IEnumerable<Property> fieldServiceProperties)
        {
            // For example, a field with required true and readonly false is returned. One with
            // required true and readonly true is dropped, and so is one with required false. The
            // result is materialised with ToList.
            return fieldServiceProperties.Select(property => new
            {
                property,
                required = (bool)property.MetaData.ServiceProperties["required"]
            }).Select(f => new {
                                        f,
                                        readOnly = (bool)f.property.MetaData.ServiceProperties["readonly"]
                                }).Where(f => !f.f.property.Name.Equals("FileLeafRef", StringComparison.OrdinalIgnoreCase) &&
                                     !f.f.property.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) && f.f.required && !f.readOnly)
                                    .Select(f => f.f.property).ToList();
        }
    }
}

/*
 * Builds the nineteen service object method definitions offered for document sets, from property
 * lists captured once in the constructor. Create calls one private builder per method. Each
 * builder makes a new Method, adds dynamic parameters, then attaches input and return properties
 * drawn from the full field property list, the derived document set property list, or shared
 * PropertyDefinitions. Three helpers decide the variable parts: GetInputProperties feeds the
 * create and update methods, while GetReturnProperties and GetDocumentSetProperties shape the read
 * and list results. The content type is optional; when it is null, content-type filtering and
 * content-type return properties are skipped.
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
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Builders
{
    /// <summary>
    /// Holds no state beyond the four fields set in the constructor, so Create can be called more
    /// than once and each call builds fresh Method instances from the same lists.
    /// </summary>
    internal class DocumentSetServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        #region Constructors

        /// <summary>
        /// k2ContentType may be null, since every use of it below is guarded. documentSetK2Fields
        /// is enumerated by GetInputProperties without a check, so it must not be null.
        /// </summary>
        internal DocumentSetServiceObjectMethodBuilder(
            IEnumerable<Property> fieldServiceProperties,
            IList<IK2Field> documentSetK2Fields,
            IK2ContentType k2ContentType)
        {
            // The incoming sequence is copied into a list once, so the builders can look
            // properties up and filter them repeatedly without enumerating the caller's sequence
            // again.
            _fieldServiceProperties = fieldServiceProperties.ToList();
            _k2ContentType = k2ContentType;
            // The document set subset is derived from the full list against the document set
            // fields. The read and list builders look up their fixed return properties here, not
            // in the full list.
            _documentSetProperties = _fieldServiceProperties.ToList().GetPropertiesForContentTypeFields(documentSetK2Fields);
            _documentSetK2Fields = documentSetK2Fields;
        }

        #endregion Constructors

        #region Methods

        #region Public methods

        /// <summary>
        /// The list order is the order the methods are returned in. Any builder that throws, such
        /// as the ID lookup in CreateGetDocumentSetDocumentsByIdMethod, aborts the whole call, so
        /// no partial list is returned.
        /// </summary>
        public IList<Method> Create()
        {
            return new List<Method>()
            {
                CreateGetDocumentSetsMethod(),
                CreateGetDocumentSetMethod(),
                CreateGetDocumentSetByIdMethod(),
                CreateGetDocumentSetDocumentsMethod(),
                CreateGetDocumentSetDocumentsByIdMethod(),
                CreateCreateDocumentSetMethod(),
                CreateUpdateDocumentSetMethod(),
                CreateUpdateDocumentSetMethodById(),
                CreateRenameDocumentSetMethod(),
                CreateRenameDocumentSetByIdMethod(),
                CreateDeleteDocumentSetMethod(),
                CreateDeleteDocumentSetByIdMethod(),
                CreateRecycleDocumentSetMethod(),
                CreateRecycleDocumentSetById(),
                CreateRestoreDocumentSetMethod(),
                CreateCopyDocumentSetMethod(),
                CreateCopyDocumentSetByIdMethod(),
                CreateMoveDocumentSetMethod(),
                CreateMoveDocumentSetByIdMethod()
            };
        }

        #endregion Public methods

        #region Create methods

        /// <summary>
        /// List method whose filter inputs are the document set value properties, a few fixed keys,
        /// and the custom fields that remain after the exclusions below.
        /// </summary>
        private Method CreateGetDocumentSetsMethod()
        {
            var methodGetDocumentSets = new Method("GetDocumentSets")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetDocumentSets }
            };
            // Add dynamic output parameters.
            methodGetDocumentSets.AddDynamicParameters();

            // These three are looked up in the full field list because they are used as filter
            // inputs. The return side looks up the same names in _documentSetProperties instead.
            var linkFilenameProperty = _fieldServiceProperties.GetPropertyByName("LinkFilename");
            var checkinCommentProperty = _fieldServiceProperties.GetPropertyByName("_CheckinComment");
            var idProperty = _fieldServiceProperties.GetPropertyByName("ID");

            // The first projection unboxes each property's servicedefined entry, so every property
            // must carry a boolean there or the cast throws. The Where keeps only properties that
            // are not service defined and are not one of four names, compared case-sensitively.
            // For example, a custom non-service-defined property named ContentType is still
            // dropped.
            var inputFieldProperties = _fieldServiceProperties.Select(property => new
            {
                property,
                serviceDefined = (bool)property.MetaData.ServiceProperties["servicedefined"]
            }).Select(f => new
            {
                f,
                typeAsString = f.property.MetaData.ServiceProperties["typeasstring"] != null ? f.property.MetaData.ServiceProperties["typeasstring"].ToString() : string.Empty
            }).Where(f => !f.f.serviceDefined
                && !(f.f.property.Name.Equals("LinkToItem"))
                && !(f.f.property.Name.Equals("FileLeafRef"))
                && !(f.f.property.Name.Equals("ContentType"))
                && !(f.f.property.Name.Equals("ContentTypeId")))?.Select(f => f.f.property).ToList();

            // With a content type present, the extension narrows the candidates further, passing
            // false as its flag. Without one, every property that passed the filter above stays an
            // input.
            if(_k2ContentType != null)
            {
                inputFieldProperties = inputFieldProperties.FilterNonContentTypeSpecificProperties(
                        _k2ContentType,
                        false).ToList();
            }

            // The order of additions sets the input order: value properties, Recursive,
            // LinkFilename, the filtered fields, Folder, ID, checkin comment, then moderation
            // comments. ID and the checkin comment are added explicitly here, whatever the filter
            // above did with them.
            methodGetDocumentSets.AddInputProperties(GetDocumentSetProperties(_documentSetProperties));
            methodGetDocumentSets.AddInputProperty(PropertyDefinitions.Recursive, false);
            methodGetDocumentSets.AddInputProperty(linkFilenameProperty);
            methodGetDocumentSets.AddInputProperties(inputFieldProperties);
            methodGetDocumentSets.AddInputProperty(PropertyDefinitions.Folder, false);
            methodGetDocumentSets.AddInputProperty(idProperty);
            methodGetDocumentSets.AddInputProperty(checkinCommentProperty);
            methodGetDocumentSets.AddInputProperty(PropertyDefinitions.ModerationComments);

            // Return properties come in three groups. First are content type fields matched to
            // document set properties (empty when there is no content type), then the writable
            // "(Value)" properties, then a fixed set of keys. The read and list builders below
            // repeat this same block, so changing one usually means changing all five.
            methodGetDocumentSets.AddReturnProperties(this.GetReturnProperties());
            methodGetDocumentSets.AddReturnProperties(GetDocumentSetProperties(_documentSetProperties));
            // These names are resolved against _documentSetProperties, so a name the constructor's
            // derivation did not keep yields whatever GetPropertyByName returns for a miss.
            methodGetDocumentSets.AddReturnProperty(_documentSetProperties.GetPropertyByName("LinkFilename"));
            methodGetDocumentSets.AddReturnProperty(_documentSetProperties.GetPropertyByName("LinkToItem"));
            methodGetDocumentSets.AddReturnProperty(_documentSetProperties.GetPropertyByName("Folder"));
            methodGetDocumentSets.AddReturnProperty(_documentSetProperties.GetPropertyByName("ID"));
            methodGetDocumentSets.AddReturnProperty(_documentSetProperties.GetPropertyByName("_CheckinComment"));
            methodGetDocumentSets.AddReturnProperty(_documentSetProperties.GetPropertyByName("ContentTypeId"));
            methodGetDocumentSets.AddReturnProperty(PropertyDefinitions.ModerationComments);

            return methodGetDocumentSets;
        }

        /// <summary>
        /// Read method that locates one document set by its file name, with Folder as a second
        /// input. It returns the same property shape as GetDocumentSets.
        /// </summary>
        private Method CreateGetDocumentSetMethod()
        {
            var methodGetDocumentSet = new Method("GetDocumentSet")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetDocumentSet }
            };
            // Add dynamic output parameters.
            methodGetDocumentSet.AddDynamicParameters();

            // Add inputs properties.
            _fieldServiceProperties.AddPropertyToMethod(methodGetDocumentSet, "LinkFilename", true, false);
            // Folder gets false as its first flag, whereas LinkFilename above gets true. This
            // pairing is repeated in every name-based builder.
            _fieldServiceProperties.AddPropertyToMethod(methodGetDocumentSet, "Folder", false, false);
            methodGetDocumentSet.AddReturnProperties(this.GetReturnProperties());
            methodGetDocumentSet.AddReturnProperties(GetDocumentSetProperties(_documentSetProperties));
            methodGetDocumentSet.AddReturnProperty(_documentSetProperties.GetPropertyByName("LinkFilename"));
            methodGetDocumentSet.AddReturnProperty(_documentSetProperties.GetPropertyByName("LinkToItem"));
            methodGetDocumentSet.AddReturnProperty(_documentSetProperties.GetPropertyByName("Folder"));
            methodGetDocumentSet.AddReturnProperty(_documentSetProperties.GetPropertyByName("ID"));
            methodGetDocumentSet.AddReturnProperty(_documentSetProperties.GetPropertyByName("_CheckinComment"));
            methodGetDocumentSet.AddReturnProperty(_documentSetProperties.GetPropertyByName("ContentTypeId"));
            methodGetDocumentSet.AddReturnProperty(PropertyDefinitions.ModerationComments);

            return methodGetDocumentSet;
        }

        /// <summary>
        /// Same as CreateGetDocumentSetMethod, except the single input is the ID property, so no
        /// folder is needed.
        /// </summary>
        private Method CreateGetDocumentSetByIdMethod()
        {
            var methodGetDocumentSetById = new Method("GetDocumentSetById")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetDocumentSetById }
            };
            // Add dynamic output parameters.
            methodGetDocumentSetById.AddDynamicParameters();

            // Add inputs properties.
            _fieldServiceProperties.AddPropertyToMethod(methodGetDocumentSetById, "ID", true, false);
            methodGetDocumentSetById.AddReturnProperties(this.GetReturnProperties());
            methodGetDocumentSetById.AddReturnProperties(GetDocumentSetProperties(_documentSetProperties));
            methodGetDocumentSetById.AddReturnProperty(_documentSetProperties.GetPropertyByName("LinkFilename"));
            methodGetDocumentSetById.AddReturnProperty(_documentSetProperties.GetPropertyByName("LinkToItem"));
            methodGetDocumentSetById.AddReturnProperty(_documentSetProperties.GetPropertyByName("Folder"));
            methodGetDocumentSetById.AddReturnProperty(_documentSetProperties.GetPropertyByName("ID"));
            methodGetDocumentSetById.AddReturnProperty(_documentSetProperties.GetPropertyByName("_CheckinComment"));
            methodGetDocumentSetById.AddReturnProperty(_documentSetProperties.GetPropertyByName("ContentTypeId"));
            methodGetDocumentSetById.AddReturnProperty(PropertyDefinitions.ModerationComments);

            return methodGetDocumentSetById;
        }

        /// <summary>
        /// List method over the documents inside one document set, identified by name and folder.
        /// Its returns reuse the document set return block unchanged.
        /// </summary>
        private Method CreateGetDocumentSetDocumentsMethod()
        {
            var methodGetDocumentSetDocuments = new Method("GetDocumentSetDocuments")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetDocumentsInDocumentSet }
            };
            // Add dynamic output parameters.
            methodGetDocumentSetDocuments.AddDynamicParameters();

            // Add inputs properties.
            _fieldServiceProperties.AddPropertyToMethod(methodGetDocumentSetDocuments, "LinkFilename", true, false);
            _fieldServiceProperties.AddPropertyToMethod(methodGetDocumentSetDocuments, "Folder", false, false);
            methodGetDocumentSetDocuments.AddReturnProperties(this.GetReturnProperties());
            methodGetDocumentSetDocuments.AddReturnProperties(GetDocumentSetProperties(_documentSetProperties));
            methodGetDocumentSetDocuments.AddReturnProperty(_documentSetProperties.GetPropertyByName("LinkFilename"));
            methodGetDocumentSetDocuments.AddReturnProperty(_documentSetProperties.GetPropertyByName("LinkToItem"));
            methodGetDocumentSetDocuments.AddReturnProperty(_documentSetProperties.GetPropertyByName("Folder"));
            methodGetDocumentSetDocuments.AddReturnProperty(_documentSetProperties.GetPropertyByName("ID"));
            methodGetDocumentSetDocuments.AddReturnProperty(_documentSetProperties.GetPropertyByName("_CheckinComment"));
            methodGetDocumentSetDocuments.AddReturnProperty(_documentSetProperties.GetPropertyByName("ContentTypeId"));
            methodGetDocumentSetDocuments.AddReturnProperty(PropertyDefinitions.ModerationComments);

            return methodGetDocumentSetDocuments;
        }

        /// <summary>
        /// ID-based variant of CreateGetDocumentSetDocumentsMethod. It resolves ID by hand rather
        /// than through AddPropertyToMethod, so a missing ID property fails with an explicit
        /// ArgumentException.
        /// </summary>
        private Method CreateGetDocumentSetDocumentsByIdMethod()
        {
            var methodGetDocumentSetDocumentsById = new Method("GetDocumentSetDocumentsById")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetDocumentsInDocumentSetById }
            };
            // Add dynamic output parameters.
            methodGetDocumentSetDocumentsById.AddDynamicParameters();

            // Add inputs properties.
            var inputProperty = _fieldServiceProperties.GetPropertyByName("ID");
            if(inputProperty != null)
            {
                methodGetDocumentSetDocumentsById.AddInputProperty(inputProperty, true);
            }
            else
            {
                // The error names the missing property, and the exception propagates out of
                // Create.
                throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "ID"));
            }

            methodGetDocumentSetDocumentsById.AddReturnProperties(this.GetReturnProperties());
            methodGetDocumentSetDocumentsById.AddReturnProperties(GetDocumentSetProperties(_documentSetProperties));
            methodGetDocumentSetDocumentsById.AddReturnProperty(_documentSetProperties.GetPropertyByName("LinkFilename"));
            methodGetDocumentSetDocumentsById.AddReturnProperty(_documentSetProperties.GetPropertyByName("LinkToItem"));
            methodGetDocumentSetDocumentsById.AddReturnProperty(_documentSetProperties.GetPropertyByName("Folder"));
            methodGetDocumentSetDocumentsById.AddReturnProperty(_documentSetProperties.GetPropertyByName("ID"));
            methodGetDocumentSetDocumentsById.AddReturnProperty(_documentSetProperties.GetPropertyByName("_CheckinComment"));
            methodGetDocumentSetDocumentsById.AddReturnProperty(_documentSetProperties.GetPropertyByName("ContentTypeId"));
            methodGetDocumentSetDocumentsById.AddReturnProperty(PropertyDefinitions.ModerationComments);

            return methodGetDocumentSetDocumentsById;
        }

        /// <summary>
        /// Create method whose inputs come from GetInputProperties, so they are the visible,
        /// writable document set fields plus LinkFilename and Folder.
        /// </summary>
        private Method CreateCreateDocumentSetMethod()
        {
            var methodCreateDocumentSet = new Method("CreateDocumentSet")
            {
                Type = MethodType.Create,
                MetaData = { DisplayName = Resources.label_CreateDocumentSet }
            };
            // Add dynamic output parameters.
            methodCreateDocumentSet.AddDynamicParameters();

            // Add inputs properties.
            methodCreateDocumentSet.AddInputProperties(this.GetInputProperties());
            // LinkFilename is then marked required on top of the inputs. GetInputProperties keeps
            // it even when it is service defined, so it is normally already among them.
            var requiredProperty = _fieldServiceProperties.GetPropertyByName("LinkFilename");
            methodCreateDocumentSet.AddRequiredProperty(requiredProperty);

            // Add return parameters
            _fieldServiceProperties.AddPropertyToMethod(methodCreateDocumentSet, "ID");
            _fieldServiceProperties.AddPropertyToMethod(methodCreateDocumentSet, "LinkToItem");

            return methodCreateDocumentSet;
        }

        /// <summary>
        /// Same inputs and required LinkFilename as CreateCreateDocumentSetMethod. It returns only
        /// the link to the updated item.
        /// </summary>
        private Method CreateUpdateDocumentSetMethod()
        {
            var methodUpdateDocumentSetMethod = new Method("UpdateDocumentSet")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_UpdateDocumentSet }
            };
            // Add dynamic output parameters.
            methodUpdateDocumentSetMethod.AddDynamicParameters();

            // Add inputs properties.
            methodUpdateDocumentSetMethod.AddInputProperties(this.GetInputProperties());
            var requiredProperty = _fieldServiceProperties.GetPropertyByName("LinkFilename");
            methodUpdateDocumentSetMethod.AddRequiredProperty(requiredProperty);

            // Add return parameters
            var fileLinkProperty = _fieldServiceProperties.GetPropertyByName("LinkToItem");
            methodUpdateDocumentSetMethod.AddReturnProperty(fileLinkProperty);

            return methodUpdateDocumentSetMethod;
        }

        /// <summary>
        /// ID identifies the item here, so the name-based locators are removed from the shared
        /// inputs below.
        /// </summary>
        private Method CreateUpdateDocumentSetMethodById()
        {
            var methodUpdateDocumentSetMethod = new Method("UpdateDocumentSetById")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_UpdateDocumentSetById }
            };
            // Add dynamic output parameters.
            methodUpdateDocumentSetMethod.AddDynamicParameters();

            // Add inputs properties.
            _fieldServiceProperties.AddPropertyToMethod(methodUpdateDocumentSetMethod, "ID", true, false);
            foreach(var inputProperty in this.GetInputProperties())
            {
                // GetInputProperties deliberately keeps LinkFilename and Folder even when they are
                // service defined (see the check in that method), so they must be stripped here.
                // The comparison ignores case, for example "folder" is also excluded.
                if(!inputProperty.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase)
                    && !inputProperty.Name.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    methodUpdateDocumentSetMethod.AddInputProperty(inputProperty, false);
                }
            }

            // Add return parameters
            _fieldServiceProperties.AddPropertyToMethod(methodUpdateDocumentSetMethod, "LinkToItem");

            return methodUpdateDocumentSetMethod;
        }

        /// <summary>
        /// Locates the set by name and folder and takes the new name as a separate input. It
        /// returns the link to the renamed item.
        /// </summary>
        private Method CreateRenameDocumentSetMethod()
        {
            var methodRenameDocumentSetMethod = new Method("RenameDocumentSet")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_RenameDocumentSet }
            };
            // Add dynamic output parameters.
            methodRenameDocumentSetMethod.AddDynamicParameters();

            // Add inputs properties.
            _fieldServiceProperties.AddPropertyToMethod(methodRenameDocumentSetMethod, "LinkFilename", true, false);
            _fieldServiceProperties.AddPropertyToMethod(methodRenameDocumentSetMethod, "Folder", false, false);
            // NewName comes from the shared PropertyDefinitions rather than the field list, so it
            // exists whatever fields the list has.
            methodRenameDocumentSetMethod.AddInputProperty(PropertyDefinitions.NewName, true);

            // Add return parameters
            _fieldServiceProperties.AddPropertyToMethod(methodRenameDocumentSetMethod, "LinkToItem");

            return methodRenameDocumentSetMethod;
        }

        /// <summary>
        /// ID-based rename: ID plus NewName in, LinkToItem out.
        /// </summary>
        private Method CreateRenameDocumentSetByIdMethod()
        {
            var methodRenameDocumentSetByIdMethod = new Method("RenameDocumentSetById")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_RenameDocumentSetById }
            };
            // Add dynamic output parameters.
            methodRenameDocumentSetByIdMethod.AddDynamicParameters();

            // Add inputs properties.
            _fieldServiceProperties.AddPropertyToMethod(methodRenameDocumentSetByIdMethod, "ID", true, false);
            methodRenameDocumentSetByIdMethod.AddInputProperty(PropertyDefinitions.NewName, true);

            // Add return parameters
            _fieldServiceProperties.AddPropertyToMethod(methodRenameDocumentSetByIdMethod, "LinkToItem");

            return methodRenameDocumentSetByIdMethod;
        }

        /// <summary>
        /// Delete by name and folder. It declares no return properties.
        /// </summary>
        private Method CreateDeleteDocumentSetMethod()
        {
            var methodDeleteDocumentSet = new Method("DeleteDocumentSet")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Resources.label_DeleteDocumentSet }
            };
            // Add dynamic output parameters.
            methodDeleteDocumentSet.AddDynamicParameters();

            // Add inputs properties.
            _fieldServiceProperties.AddPropertyToMethod(methodDeleteDocumentSet, "LinkFilename", true, false);
            _fieldServiceProperties.AddPropertyToMethod(methodDeleteDocumentSet, "Folder", false, false);

            return methodDeleteDocumentSet;
        }

        /// <summary>
        /// Delete by ID only, with no return properties.
        /// </summary>
        private Method CreateDeleteDocumentSetByIdMethod()
        {
            var methodDeleteDocumentSetByIdMethod = new Method("DeleteDocumentSetById")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Resources.label_DeleteDocumentSetById }
            };
            // Add dynamic output parameters.
            methodDeleteDocumentSetByIdMethod.AddDynamicParameters();

            // Add inputs properties.
            _fieldServiceProperties.AddPropertyToMethod(methodDeleteDocumentSetByIdMethod, "ID", true, false);

            return methodDeleteDocumentSetByIdMethod;
        }

        /// <summary>
        /// The RecycleBinItemId it returns is the value that CreateRestoreDocumentSetMethod takes
        /// as input, so the two methods form a recycle-then-restore pair.
        /// </summary>
        private Method CreateRecycleDocumentSetMethod()
        {
            var methodRecycleDocumentSet = new Method("RecycleDocumentSet")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_RecycleDocumentSet }
            };
            // Add dynamic output parameters.
            methodRecycleDocumentSet.AddDynamicParameters();

            // Add inputs properties.
            _fieldServiceProperties.AddPropertyToMethod(methodRecycleDocumentSet, "LinkFilename", true, false);
            _fieldServiceProperties.AddPropertyToMethod(methodRecycleDocumentSet, "Folder", false, false);

            // This shared definition is the same one used as the restore input, which keeps the
            // output of one method and the input of the other under the same property.
            methodRecycleDocumentSet.AddReturnProperty(PropertyDefinitions.RecycleBinItemId);

            return methodRecycleDocumentSet;
        }

        /// <summary>
        /// ID-based recycle. It also returns RecycleBinItemId for use with RestoreDocumentSet.
        /// </summary>
        private Method CreateRecycleDocumentSetById()
        {
            var methodRecycleDocumentSetById = new Method("RecycleDocumentSetById")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_RecycleDocumentSetById }
            };
            // Add dynamic output parameters.
            methodRecycleDocumentSetById.AddDynamicParameters();

            // Add inputs properties.
            _fieldServiceProperties.AddPropertyToMethod(methodRecycleDocumentSetById, "ID", true, false);

            methodRecycleDocumentSetById.AddReturnProperty(PropertyDefinitions.RecycleBinItemId);

            return methodRecycleDocumentSetById;
        }

        /// <summary>
        /// Its only input is RecycleBinItemId. It adds no name, folder or ID, because the recycle
        /// bin entry identifies the item.
        /// </summary>
        private Method CreateRestoreDocumentSetMethod()
        {
            var methodRestoreRecycleBinDocumentSet = new Method("RestoreDocumentSet")
            {
                Type = MethodType.Execute,
                MetaData = { DisplayName = Resources.label_RestoreRecycleBinDocumentSet }
            };
            // Add dynamic output parameters.
            methodRestoreRecycleBinDocumentSet.AddDynamicParameters();

            // Add inputs properties.
            methodRestoreRecycleBinDocumentSet.AddInputProperty(PropertyDefinitions.RecycleBinItemId, true);

            return methodRestoreRecycleBinDocumentSet;
        }

        /// <summary>
        /// Copy takes the destination first (site URL and list title, both passed with true), then
        /// optional folder path and the overwrite and conflict switches, then the source set by
        /// name and folder.
        /// </summary>
        private Method CreateCopyDocumentSetMethod()
        {
            var methodCopyDocumentSet = new Method("CopyDocumentSet")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Resources.label_CopyDocumentSet
                }
            };

            // Dynamic Parameters
            methodCopyDocumentSet.AddDynamicParameters();

            // Add Ancestor properties
            methodCopyDocumentSet.AddInputProperty(PropertyDefinitions.DestinationSiteUrl, true);

            // Add Sibling properties
            methodCopyDocumentSet.AddInputProperty(PropertyDefinitions.DestinationListTitle, true);
            // These three use AddInputProperty's single-argument overload, unlike the two
            // destination inputs above that pass true.
            methodCopyDocumentSet.AddInputProperty(PropertyDefinitions.DestinationFolderPath);
            methodCopyDocumentSet.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument);
            methodCopyDocumentSet.AddInputProperty(PropertyDefinitions.IgnoreConflicts);

            // Add Item Properties
            _fieldServiceProperties.AddPropertyToMethod(methodCopyDocumentSet, "LinkFilename", true, false);
            _fieldServiceProperties.AddPropertyToMethod(methodCopyDocumentSet, "Folder", false, false);

            // Add Copy Result Properties
            _fieldServiceProperties.AddPropertyToMethod(methodCopyDocumentSet, "LinkToItem");

            return methodCopyDocumentSet;
        }

        /// <summary>
        /// Same destination inputs as CreateCopyDocumentSetMethod, with the source located by ID
        /// instead of name and folder.
        /// </summary>
        private Method CreateCopyDocumentSetByIdMethod()
        {
            var methodCopyDocumentSetById = new Method("CopyDocumentSetById")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Resources.label_CopyDocumentSetById
                }
            };

            // Dynamic Parameters
            methodCopyDocumentSetById.AddDynamicParameters();

            // Add Ancestor properties
            methodCopyDocumentSetById.AddInputProperty(PropertyDefinitions.DestinationSiteUrl, true);

            // Add Sibling properties
            methodCopyDocumentSetById.AddInputProperty(PropertyDefinitions.DestinationListTitle, true);
            methodCopyDocumentSetById.AddInputProperty(PropertyDefinitions.DestinationFolderPath);
            methodCopyDocumentSetById.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument);
            methodCopyDocumentSetById.AddInputProperty(PropertyDefinitions.IgnoreConflicts);

            // Add Item Properties
            _fieldServiceProperties.AddPropertyToMethod(methodCopyDocumentSetById, "ID", true, false);

            // Add Copy Result Properties
            _fieldServiceProperties.AddPropertyToMethod(methodCopyDocumentSetById, "LinkToItem");

            return methodCopyDocumentSetById;
        }

        /// <summary>
        /// Declares the same inputs and return as CreateCopyDocumentSetMethod, differing only in
        /// name and display label.
        /// </summary>
        private Method CreateMoveDocumentSetMethod()
        {
            var methodMoveDocumentSet = new Method("MoveDocumentSet")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Resources.label_MoveDocumentSet
                }
            };

            // Dynamic Parameters
            methodMoveDocumentSet.AddDynamicParameters();

            // Add Ancestor properties
            methodMoveDocumentSet.AddInputProperty(PropertyDefinitions.DestinationSiteUrl, true);

            // Add Sibling properties
            methodMoveDocumentSet.AddInputProperty(PropertyDefinitions.DestinationListTitle, true);
            methodMoveDocumentSet.AddInputProperty(PropertyDefinitions.DestinationFolderPath);
            methodMoveDocumentSet.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument);
            methodMoveDocumentSet.AddInputProperty(PropertyDefinitions.IgnoreConflicts);

            // Add Item Properties
            _fieldServiceProperties.AddPropertyToMethod(methodMoveDocumentSet, "LinkFilename", true, false);
            _fieldServiceProperties.AddPropertyToMethod(methodMoveDocumentSet, "Folder", false, false);

            // Add Copy Result Properties
            _fieldServiceProperties.AddPropertyToMethod(methodMoveDocumentSet, "LinkToItem");

            return methodMoveDocumentSet;
        }

        /// <summary>
        /// Same inputs as CreateMoveDocumentSetMethod with ID as the locator. Here the ID input is
        /// added before the dynamic parameters, whereas the other builders add dynamic parameters
        /// first.
        /// </summary>
        private Method CreateMoveDocumentSetByIdMethod()
        {
            var methodMoveDocumentSetById = new Method("MoveDocumentSetById")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Resources.label_MoveDocumentSetById
                }
            };

            // Add Item Properties
            _fieldServiceProperties.AddPropertyToMethod(methodMoveDocumentSetById, "ID", true, false);

            // Dynamic Parameters
            methodMoveDocumentSetById.AddDynamicParameters();

            // Add Ancestor properties
            methodMoveDocumentSetById.AddInputProperty(PropertyDefinitions.DestinationSiteUrl, true);

            // Add Sibling properties
            methodMoveDocumentSetById.AddInputProperty(PropertyDefinitions.DestinationListTitle, true);
            methodMoveDocumentSetById.AddInputProperty(PropertyDefinitions.DestinationFolderPath);
            methodMoveDocumentSetById.AddInputProperty(PropertyDefinitions.OverwriteExistingDocument);
            methodMoveDocumentSetById.AddInputProperty(PropertyDefinitions.IgnoreConflicts);

            // Add Copy Result Properties
            _fieldServiceProperties.AddPropertyToMethod(methodMoveDocumentSetById, "LinkToItem");

            return methodMoveDocumentSetById;
        }
        #endregion Create methods

        #region Private utility methods
        /// <summary>
        /// Walks the document set fields in order and returns the matching service properties that
        /// may be written. A field survives only if it is visible and writable, has a service
        /// property, is not service defined unless it is LinkFilename or Folder, is not one of
        /// three excluded names, and is not Title on a "Document Set" content type.
        /// </summary>
        private IEnumerable<Property> GetInputProperties()
        {
            // Declared outside the loop and written only when a field is found in the content
            // type, so a value read for one field is still present when later fields are checked.
            string contentTypeName = string.Empty;
            var k2Properties = new List<Property>();

            foreach (var documentSetField in _documentSetK2Fields)
            {
                // Values returned from the content type are: display name, internal name and type as string.
                // If values are not found for readonly, hidden and typeasstring default value is used.
                bool readOnlyField = documentSetField.GetProperty<bool>(SharePointField.ReadOnlyField);
                bool hiddenField = documentSetField.GetProperty<bool>(SharePointField.Hidden);
                string fieldInternalName = documentSetField.GetProperty<string>(SharePointField.InternalName);
                var documentSetProp = _fieldServiceProperties.GetPropertyByName(fieldInternalName);

                bool servicedefined = false;
                if (documentSetProp != null)
                {
                    // Missing metadata counts as not service defined, because false is passed as
                    // the default value.
                    servicedefined = documentSetProp.MetaData.ServiceProperties.GetServicePropertyValue("servicedefined", false);
                }

                string fieldRequired = documentSetField.GetProperty<string>(SharePointField.TypeAsString);

                // Verifying if it is a content type field.
                var k2ContentTypeField = _k2ContentType?.Fields.GetK2FieldByInternalName(fieldInternalName);
                if (k2ContentTypeField != null)
                {
                    // The content type name is read here, so a Title field that belongs to the
                    // content type sets it before the Title check below runs.
                    _k2ContentType.TryGetProperty("Name", out contentTypeName);

                    // Default values are overwritten using content type
                    readOnlyField = k2ContentTypeField.GetProperty<bool>(SharePointField.ReadOnlyField);
                    hiddenField = k2ContentTypeField.GetProperty<bool>(SharePointField.Hidden);
                }

                // These values evaluate the the required state of the attributes for the list property.
                if (readOnlyField || hiddenField)
                    continue;

                // A field without a matching list service property cannot be offered as an input.
                if (documentSetProp == null)
                    continue;

                // This comparison is case-sensitive, unlike the exclusions that follow. For
                // example, a service-defined field named Editor is dropped, while a
                // service-defined LinkFilename passes.
                if (servicedefined && !fieldInternalName.Equals("LinkFilename") && !fieldInternalName.Equals("Folder"))
                    continue;

                // These three are excluded by name, ignoring case, even when they are writable and
                // not service defined.
                if (fieldInternalName.Equals("FileLeafRef", StringComparison.OrdinalIgnoreCase) ||
                    fieldInternalName.Equals("ContentType", StringComparison.OrdinalIgnoreCase) ||
                    fieldInternalName.Equals("ContentTypeId", StringComparison.OrdinalIgnoreCase))
                    continue;

                // On a content type named "Document Set" (compared ignoring case), Title is never
                // offered as an input. On any other content type name, it is.
                if (StringComparer.OrdinalIgnoreCase.Equals(documentSetProp.Name, "Title") &&
                    StringComparer.OrdinalIgnoreCase.Equals(contentTypeName, "Document Set"))
                    continue;

                k2Properties.Add(documentSetProp);
            }
            return k2Properties;
        }

        /// <summary>
        /// Keeps properties whose display name contains "(Value)" (a case-sensitive match) and
        /// whose readonly entry is false, preserving input order. For example, "Status (Value)" is
        /// kept when writable and dropped when read-only, and "Status" is always dropped. Every
        /// property must carry a boolean readonly entry, or the cast throws.
        /// </summary>
        public static IList<Property> GetDocumentSetProperties(IList<Property> documentSetProperties)
        {
            return documentSetProperties.Select(property => new
            {
                property,
                the_readonly = (bool)property.MetaData.ServiceProperties["readonly"]
            }).Where(f => f.property.MetaData.DisplayName.Contains("(Value)") && !f.the_readonly).Select(f => f.property).ToList();
        }
        /// <summary>
        /// Maps the content type's visible fields, in content type order, to document set
        /// properties with the same name. Each field adds at most one property.
        /// </summary>
        private IEnumerable<Property> GetReturnProperties()
        {
            var retProps = new List<Property>();
            string contentTypeName = string.Empty;

            // Without a content type there is nothing to match, so callers receive an empty
            // sequence and their return lists start with the "(Value)" properties instead.
            if (_k2ContentType == null)
                return retProps;

            _k2ContentType.TryGetProperty("Name", out contentTypeName);

            // For each field in the content type.
            foreach (var field in _k2ContentType.Fields)
            {
                string internalName = field.GetProperty<string>(SharePointField.InternalName);
                bool isHidden = field.GetProperty<bool>(SharePointField.Hidden);

                // FileLeafRef and hidden fields are skipped before any matching. internalName must
                // not be null here, because Equals is called on it.
                if (internalName.Equals("FileLeafRef", StringComparison.OrdinalIgnoreCase)
                    || isHidden)
                {
                    continue;
                }

                //  Check each field in documentSet.
                foreach (var serviceObjectProperty in _documentSetProperties)
                {
                    // The content type name does not change inside the loop, so on a "Document
                    // Set" content type Title never matches. For example, with fields [Title,
                    // Budget] only Budget can be added.
                    if (StringComparer.OrdinalIgnoreCase.Equals(serviceObjectProperty.Name, "Title")
                        && StringComparer.OrdinalIgnoreCase.Equals(contentTypeName, "Document Set"))
                        continue;

                    // Name matching is ordinal and case-sensitive. The break stops at the first
                    // document set property with that name, so a duplicate name cannot add the
                    // same field twice.
                    if (field.GetProperty<string>(SharePointField.InternalName).Equals(serviceObjectProperty.Name))
                    {
                        retProps.Add(serviceObjectProperty);
                        break;
                    }
                }
            }
            return retProps;
        }
        #endregion Private utility methods

        #endregion Methods

        #region Members

        /// <summary>
        /// Full field property list copied from the constructor argument. Filter inputs and locator
        /// keys (ID, LinkFilename, Folder, LinkToItem) are resolved from it.
        /// </summary>
        private IList<Property> _fieldServiceProperties;
        /// <summary>
        /// Subset derived from the full list against the document set fields. It supplies the fixed
        /// return properties and the candidates for GetReturnProperties and
        /// GetDocumentSetProperties.
        /// </summary>
        private IList<Property> _documentSetProperties;
        /// <summary>
        /// The document set fields as given. GetInputProperties iterates them to decide which
        /// inputs create and update accept.
        /// </summary>
        private IList<IK2Field> _documentSetK2Fields;
        /// <summary>
        /// May be null. GetReturnProperties then returns nothing, GetInputProperties falls back to
        /// each field's own flags, and GetDocumentSets skips its content-type filter.
        /// </summary>
        private IK2ContentType _k2ContentType;

        #endregion
    }
}

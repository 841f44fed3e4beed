/*
 * Builds replacement field definitions for a fixed set of well-known SharePoint internal names:
 * ID, FileLeafRef, LinkFilename, _CheckinComment, _ModerationComments and _UIVersionString. Create
 * walks the fields of the list held in the creation info. Whenever one of those names turns up, it
 * adds a definition that a static Build method fills in from scratch, rather than copying the
 * list's own field. A case-insensitive lookup over the growing result keeps each name to one
 * entry. An optional folder field from K2FolderFieldBuilder always goes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    using K2Field = SourceCode.SmartObjects.Services.SharePoint15.Common.Models.K2Field;

    /// <summary>
    /// Emits hand-built definitions only for names the list actually contains, so a list without a
    /// FileLeafRef field never gets one.
    /// </summary>
    internal class K2SpecificFieldBuilder : K2FieldBuilderBase
    {
        /// <summary>
        /// Both arguments go straight to the base class, which exposes the creation info used by
        /// Create.
        /// </summary>
        internal K2SpecificFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
          : base(k2Field, k2FieldCreationInfo)
        { }

        /// <summary>
        /// Returns a new list each call. Every definition carries a fresh Guid, so two calls never
        /// produce equal Id values.
        /// </summary>
        public override IList<IK2Field> Create()
        {
            var k2Fields = new List<IK2Field>();
            // Only the first folder field is kept. When the folder builder yields nothing, the
            // result starts empty.
            var k2FolderField = new K2FolderFieldBuilder(K2FieldCreationInfo).Create().FirstOrDefault();
            if (k2FolderField != null)
                k2Fields.Add(k2FolderField);

            // Output order follows the list's field order, after the folder entry. Fields with
            // none of the six names add nothing.
            foreach (K2Field field in K2FieldCreationInfo.K2List.Fields)
            {
                // Each list field needs an InternalName value, since a null here makes the Equals
                // calls below throw.
                var internalFieldName = field.GetProperty<string>("InternalName");

                // The GetField guard stops a second ID entry, whether it would come from a
                // repeated list field or from the folder entry.
                if (internalFieldName.Equals("ID", StringComparison.OrdinalIgnoreCase) && GetField("ID", k2Fields) == null)
                {
                    var idField = BuildIDField();

                    k2Fields.Add(idField);
                }

                if (internalFieldName.Equals("FileLeafRef", StringComparison.OrdinalIgnoreCase) && GetField("FileLeafRef", k2Fields) == null)
                {
                    var fileLeafRefField = BuildFileLeafRefField(K2FieldCreationInfo.K2List);

                    k2Fields.Add(fileLeafRefField);
                }

                if (internalFieldName.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase) && GetField("LinkFilename", k2Fields) == null)
                {
                    var linkFilenameField = BuildLinkFilenameField();

                    k2Fields.Add(linkFilenameField);
                }

                if (internalFieldName.Equals("_CheckinComment", StringComparison.OrdinalIgnoreCase) && GetField("_CheckinComment", k2Fields) == null)
                {
                    var checkinCommentField = BuildCheckinCommentField();

                    k2Fields.Add(checkinCommentField);
                }

                // The list's base type picks which inclusion flag applies. With base type 1 and
                // IncludeHiddenLibraryFields set, the field is added. Otherwise control falls to
                // the else branch. Base type 1 with only IncludeHiddenListFields set therefore
                // still adds it. With both flags off, nothing is added.
                if (internalFieldName.Equals("_ModerationComments", StringComparison.OrdinalIgnoreCase) && GetField("_ModerationComments", k2Fields) == null)
                {
                    if (K2FieldCreationInfo.K2List.GetProperty<int>(SharePointList.BaseType) == 1 && K2FieldCreationInfo.IncludeHiddenLibraryFields)
                    {
                        var moderationCommentsField = BuildModerationCommentsField();

                        k2Fields.Add(moderationCommentsField);
                    }
                    else
                    {
                        if (K2FieldCreationInfo.IncludeHiddenListFields)
                        {
                            var moderationCommentsField = BuildModerationCommentsField();

                            k2Fields.Add(moderationCommentsField);
                        }
                    }
                }

                // The field is added only when the list's EnableVersioning property is true, even
                // if the list contains _UIVersionString.
                if (internalFieldName.Equals("_UIVersionString", StringComparison.OrdinalIgnoreCase) && K2FieldCreationInfo.K2List.GetProperty<bool>("EnableVersioning") && GetField("_UIVersionString", k2Fields) == null)
                {
                    var uiVersionStringField = BuildUiVersionStringField();

                    k2Fields.Add(uiVersionStringField);
                }
            }

            // The result may be empty when there is no folder field and none of the six names
            // appear.
            return k2Fields;
        }

        /// <summary>
        /// Returns the first field whose InternalName matches, ignoring case, or null. "id" and
        /// "ID" therefore count as the same entry.
        /// </summary>
        private static IK2Field GetField(string internalName, IEnumerable<IK2Field> fieldCollection)
        {
            // Pairs each field with its InternalName so the filter and the returned element come
            // from one read.
            return fieldCollection.Select(k2Field => new { k2Field, fieldName = k2Field.GetProperty<string>(SharePointField.InternalName) })
                .Where(f => f.fieldName.Equals(internalName, StringComparison.OrdinalIgnoreCase))
                .Select(f => f.k2Field).FirstOrDefault();
        }

        /// <summary>
        /// Describes ID as a read-only, visible Counter field.
        /// </summary>
        private static IK2Field BuildIDField()
        {
            IK2Field k2Field = new K2Field();

            // The Guid is new on each call and is not taken from the list's own ID field.
            k2Field.SetProperty(SharePointField.Id, Guid.NewGuid());
            k2Field.SetProperty(SharePointField.Title, "ID");
            k2Field.SetProperty(SharePointField.InternalName, "ID");
            k2Field.SetProperty(SharePointField.StaticName, "ID");
            k2Field.SetProperty(SharePointField.TypeAsString, "Counter");
            k2Field.SetProperty(SharePointField.EntityPropertyName, "ID");
            k2Field.SetProperty(SharePointField.ReadOnlyField, true);
            k2Field.SetProperty(SharePointField.Required, false);
            k2Field.SetProperty(SharePointField.Hidden, false);
            k2Field.SetProperty(SharePointField.Sealed, false);
            k2Field.SetProperty(K2Fields.ServiceDefinedField, false);
            k2Field.SetProperty(SharePointField.Description, string.Empty);
            k2Field.SetProperty(SharePointField.DefaultValue, string.Empty);

            return k2Field;

        }

        /// <summary>
        /// Describes approver comments as a hidden, read-only Note field with plain text and six
        /// lines. The entity property name adds the OData_ prefix to the internal name.
        /// </summary>
        private static IK2Field BuildModerationCommentsField()
        {
            IK2Field k2Field = new K2Field();

            k2Field.SetProperty(SharePointField.Id, Guid.NewGuid());
            k2Field.SetProperty(SharePointField.Title, "Approver Comments");
            k2Field.SetProperty(SharePointField.InternalName, "_ModerationComments");
            k2Field.SetProperty(SharePointField.StaticName, "_ModerationComments");
            k2Field.SetProperty(SharePointField.TypeAsString, "Note");
            k2Field.SetProperty(SharePointField.EntityPropertyName, "OData__ModerationComments");
            k2Field.SetProperty(SharePointField.ReadOnlyField, true);
            k2Field.SetProperty(SharePointField.Hidden, true);
            k2Field.SetProperty(SharePointField.Sealed, false);
            k2Field.SetProperty(SharePointField.EnforceUniqueValues, false);
            k2Field.SetProperty(SharePointField.Required, false);
            k2Field.SetProperty(SharePointField.MultiLineAppendOnly, false);
            k2Field.SetProperty(SharePointField.MultiLineNumberOfLines, 6);
            k2Field.SetProperty(SharePointField.MultiLineRichText, false);
            k2Field.SetProperty(SharePointField.Description, string.Empty);
            k2Field.SetProperty(K2Fields.ServiceDefinedField, false);
            k2Field.SetProperty(SharePointField.ValidationFormula, string.Empty);
            k2Field.SetProperty(SharePointField.ValidationMessage, string.Empty);
            k2Field.SetProperty(SharePointField.DefaultValue, string.Empty);

            return k2Field;
        }

        /// <summary>
        /// Describes the version label as a read-only, visible Text field capped at 255 characters.
        /// </summary>
        private static IK2Field BuildUiVersionStringField()
        {
            IK2Field k2Field = new K2Field();

            k2Field.SetProperty(SharePointField.Id, Guid.NewGuid());
            k2Field.SetProperty(SharePointField.Title, "Version");
            k2Field.SetProperty(SharePointField.InternalName, "_UIVersionString");
            k2Field.SetProperty(SharePointField.StaticName, "_UIVersionString");
            k2Field.SetProperty(SharePointField.TypeAsString, "Text");
            k2Field.SetProperty(SharePointField.EntityPropertyName, "OData__UIVersionString");
            k2Field.SetProperty(SharePointField.Description, string.Empty);
            k2Field.SetProperty(SharePointField.ReadOnlyField, true);
            k2Field.SetProperty(SharePointField.Required, false);
            k2Field.SetProperty(SharePointField.Hidden, false);
            k2Field.SetProperty(SharePointField.Sealed, false);
            k2Field.SetProperty(K2Fields.ServiceDefinedField, false);
            k2Field.SetProperty(SharePointField.MaxLength, 255);
            k2Field.SetProperty(SharePointField.DefaultValue, string.Empty);

            return k2Field;

        }

        /// <summary>
        /// Describes the check-in comment as a read-only Lookup field that reads CheckinComment.
        /// Its lookup parent is set to its own internal name.
        /// </summary>
        private static IK2Field BuildCheckinCommentField()
        {
            IK2Field k2Field = new K2Field();

            k2Field.SetProperty(SharePointField.Id, Guid.NewGuid());
            k2Field.SetProperty(SharePointField.Title, "Check In Comment");
            k2Field.SetProperty(SharePointField.InternalName, "_CheckinComment");
            k2Field.SetProperty(SharePointField.StaticName, "_CheckinComment");
            k2Field.SetProperty(SharePointField.LookupField, "CheckinComment");
            // The value is stored as the string "false", not a bool, unlike the other flags set
            // here.
            k2Field.SetProperty(SharePointField.IsRelationship, "false");
            k2Field.SetProperty(SharePointField.TypeAsString, "Lookup");
            k2Field.SetProperty(SharePointField.EntityPropertyName, "OData__CheckinComment");
            k2Field.SetProperty(SharePointField.ReadOnlyField, true);
            k2Field.SetProperty(SharePointField.Hidden, false);
            k2Field.SetProperty(SharePointField.Required, false);
            k2Field.SetProperty(SharePointField.Sealed, false);
            k2Field.SetProperty(K2Fields.ServiceDefinedField, false);
            k2Field.SetProperty(K2Fields.LookupParentField, "_CheckinComment");
            k2Field.SetProperty(SharePointField.ValidationFormula, string.Empty);
            k2Field.SetProperty(SharePointField.ValidationMessage, string.Empty);
            k2Field.SetProperty(SharePointField.DefaultValue, string.Empty);
            k2Field.SetProperty(SharePointField.Description, string.Empty);

            return k2Field;

        }

        /// <summary>
        /// The title depends on the list's base type: 1 gives "Document", any other value gives
        /// "File". Both cases produce the same hidden, writable File-typed field.
        /// </summary>
        private static IK2Field BuildFileLeafRefField(IK2List k2List)
        {
            IK2Field k2Field = new K2Field();

            k2Field.SetProperty(SharePointField.Id, Guid.NewGuid());

            // Reads the base type as an int, the same read Create uses for the moderation comments
            // choice.
            if (k2List.GetProperty<int>(SharePointList.BaseType) == 1)
                k2Field.SetProperty(SharePointField.Title, "Document");
            else
                k2Field.SetProperty(SharePointField.Title, "File");

            k2Field.SetProperty(SharePointField.InternalName, "FileLeafRef");
            k2Field.SetProperty(SharePointField.StaticName, "FileLeafRef");
            k2Field.SetProperty(SharePointField.EntityPropertyName, "FileLeafRef");
            k2Field.SetProperty(SharePointField.TypeAsString, "File");
            k2Field.SetProperty(SharePointField.ReadOnlyField, false);
            k2Field.SetProperty(SharePointField.Required, false);
            k2Field.SetProperty(SharePointField.Hidden, true);
            k2Field.SetProperty(SharePointField.Sealed, false);
            k2Field.SetProperty(K2Fields.ServiceDefinedField, false);
            k2Field.SetProperty(SharePointField.Description, string.Empty);
            k2Field.SetProperty(SharePointField.DefaultValue, string.Empty);

            return k2Field;
        }

        /// <summary>
        /// Describes the display name as a hidden, writable Text field titled "Name". It is the
        /// only builder here that marks the field as service-defined.
        /// </summary>
        private static IK2Field BuildLinkFilenameField()
        {
            IK2Field k2Field = new K2Field();

            k2Field.SetProperty(SharePointField.Id, Guid.NewGuid());
            k2Field.SetProperty(SharePointField.Title, "Name");
            k2Field.SetProperty(SharePointField.InternalName, "LinkFilename");
            k2Field.SetProperty(SharePointField.StaticName, "LinkFilename");
            k2Field.SetProperty(SharePointField.EntityPropertyName, "LinkFilename");
            k2Field.SetProperty(SharePointField.TypeAsString, "Text");
            k2Field.SetProperty(SharePointField.ReadOnlyField, false);
            k2Field.SetProperty(SharePointField.Required, false);
            k2Field.SetProperty(SharePointField.Hidden, true);
            k2Field.SetProperty(SharePointField.Sealed, false);
            // This flag is true only here; every other builder sets it to false.
            k2Field.SetProperty(K2Fields.ServiceDefinedField, true);
            // This second assignment replaces the "LinkFilename" value set above, so the finished
            // field maps to FileLeafRef.
            k2Field.SetProperty(SharePointField.EntityPropertyName, "FileLeafRef");
            k2Field.SetProperty(SharePointField.DefaultValue, string.Empty);

            return k2Field;

        }
    }
}

/*
 * Builds a fixed catalog of property definitions that other code reads field by field; the class
 * has no methods. Each public static readonly field is set once, during static initialization, by
 * a call to PropertyDefinition.GetInstance. Each call passes a system name string and a display
 * label read from the resource class. Many calls also pass a SoType, a new HashSet of markers
 * taken from ServicePropertyDefinitions, or both. The regions only group the fields for reading.
 * Several system name strings repeat across fields, so a field stands for a whole combination of
 * name, label, type and markers, not for a unique name.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SP15CommonRes = SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties
{
    /// <summary>
    /// Being static, the class cannot be instantiated or inherited. It declares no static
    /// constructor, so C# runs all field initializers in textual order at some point before the
    /// first static field is read. Every GetInstance call and every resource read below therefore
    /// happens in that one pass. If any of them throws, the type initializer fails, and that access
    /// and every later access to any field in this class throws TypeInitializationException. Adding
    /// a field whose initializer can fail puts all the others at risk.
    /// </summary>
    public static class PropertyDefinitions
    {
        #region Attachment SmartObject

        /// <summary>
        /// Arguments are positional: system name first, then the label, then the SoType. The three
        /// attachment fields use three different types: Text for who added it, DateTime for when,
        /// and HyperLink for the link. AttachmentLink is the only field in the class declared
        /// HyperLink.
        /// </summary>
        public static readonly IPropertyDefinition AttachmentAddedBy = PropertyDefinition.GetInstance("AddedBy", SP15CommonRes.label_AddedBy, SoType.Text);
        public static readonly IPropertyDefinition AttachmentDateAdded = PropertyDefinition.GetInstance("DateAdded", SP15CommonRes.label_DateAdded, SoType.DateTime);
        public static readonly IPropertyDefinition AttachmentLink = PropertyDefinition.GetInstance("AttachmentLink", SP15CommonRes.label_AttachmentLink, SoType.HyperLink);

        #endregion

        #region ContentType SmartObject

        /// <summary>
        /// The system name "IsDefault" is used again by DefaultServer further down. Both are YesNo
        /// but carry different labels, so the two fields differ only in what they display.
        /// </summary>
        public static readonly IPropertyDefinition IsDefault = PropertyDefinition.GetInstance("IsDefault", SP15CommonRes.label_IsDefault, SoType.YesNo);
        /// <summary>
        /// ContentTypeId is built with the label resource label_ListContentTypeId, the same one
        /// ListContentTypeId uses on the next line. The two fields therefore show the same label
        /// while their system names differ.
        /// </summary>
        public static readonly IPropertyDefinition ContentTypeId = PropertyDefinition.GetInstance("ContentTypeId", SP15CommonRes.label_ListContentTypeId, SoType.Text);
        public static readonly IPropertyDefinition ListContentTypeId = PropertyDefinition.GetInstance("ListContentTypeId", SP15CommonRes.label_ListContentTypeId, SoType.Text);
        /// <summary>
        /// ContentTypes and ContentTypesIds are declared Text, whereas Fields and Views further
        /// down use SoType.MultiValue. A collection of content types is therefore typed here as a
        /// single text value.
        /// </summary>
        public static readonly IPropertyDefinition ContentTypes = PropertyDefinition.GetInstance("ContentTypes", SP15CommonRes.label_ContentTypes, SoType.Text);
        public static readonly IPropertyDefinition ContentTypeName = PropertyDefinition.GetInstance("ContentTypeName", SP15CommonRes.label_ContentTypeName, SoType.Text);
        public static readonly IPropertyDefinition ContentTypesIds = PropertyDefinition.GetInstance("ContentTypesIds", SP15CommonRes.label_ContentTypesIds, SoType.Text);
        public static readonly IPropertyDefinition ListContentTypeName = PropertyDefinition.GetInstance("ListContentTypeName", SP15CommonRes.label_ListContentTypeName, SoType.Text);
        /// <summary>
        /// The field is called ContentTypeGroup, but the system name passed is just "Group". Any
        /// match by system name has to use "Group".
        /// </summary>
        public static readonly IPropertyDefinition ContentTypeGroup = PropertyDefinition.GetInstance("Group", SP15CommonRes.label_ContentTypeGroup, SoType.Text);
        public static readonly IPropertyDefinition DefaultContentTypeId = PropertyDefinition.GetInstance("DefaultContentTypeId", SP15CommonRes.label_DefaultContentTypeId, SoType.Text);
        /// <summary>
        /// The field name, the system name "ListDefaultContentType" and the label resource
        /// label_DefaultOrFirstSupportedContentType all differ from one another. When matching or
        /// renaming, go by the string literal, not by the field name.
        /// </summary>
        public static readonly IPropertyDefinition DefaultContentTypeName = PropertyDefinition.GetInstance("ListDefaultContentType", SP15CommonRes.label_DefaultOrFirstSupportedContentType, SoType.Text);
        public static readonly IPropertyDefinition ListIsDefaultContentType = PropertyDefinition.GetInstance("ListIsDefaultContentType", SP15CommonRes.label_ListIsDefaultContentType, SoType.YesNo);
        /// <summary>
        /// ListContentTypesEnabled is distinct from ContentTypesEnabled in the list region below.
        /// The system names differ by the "List" prefix and each has its own label; both are YesNo.
        /// </summary>
        public static readonly IPropertyDefinition ListContentTypesEnabled = PropertyDefinition.GetInstance("ListContentTypesEnabled", SP15CommonRes.label_ListContentTypesEnabled, SoType.YesNo);
        public static readonly IPropertyDefinition UnsupportedContentTypes = PropertyDefinition.GetInstance("UnsupportedContentTypes", SP15CommonRes.label_UnsupportedContentTypes, SoType.Text);
        /// <summary>
        /// IsDefaultContentType reuses label_ListIsDefaultContentType from ListIsDefaultContentType
        /// three lines up. The two YesNo fields differ only by the "List" prefix in the system
        /// name.
        /// </summary>
        public static readonly IPropertyDefinition IsDefaultContentType = PropertyDefinition.GetInstance("IsDefaultContentType", SP15CommonRes.label_ListIsDefaultContentType, SoType.YesNo);
        /// <summary>
        /// IncludeFolderContentType and IncludeHiddenContentTypes are declared YesNo. The two
        /// Include flags after them are declared Text.
        /// </summary>
        public static readonly IPropertyDefinition IncludeFolderContentType = PropertyDefinition.GetInstance("IncludeFolderContentType", SP15CommonRes.label_IncludeFolderContentType, SoType.YesNo);
        public static readonly IPropertyDefinition IncludeHiddenContentTypes = PropertyDefinition.GetInstance("IncludeHiddenContentTypes", SP15CommonRes.label_IncludeHiddenContentTypes, SoType.YesNo);
        /// <summary>
        /// IncludeInvalidRedirectContentTypes and IncludeUnsupportedContentTypes pass SoType.Text,
        /// so a value for either is typed as text rather than as a YesNo flag. This differs from
        /// the two Include fields just above.
        /// </summary>
        public static readonly IPropertyDefinition IncludeInvalidRedirectContentTypes = PropertyDefinition.GetInstance("IncludeInvalidRedirectContentTypes", SP15CommonRes.label_IncludeInvalidRedirectContentTypes, SoType.Text);
        public static readonly IPropertyDefinition IncludeUnsupportedContentTypes = PropertyDefinition.GetInstance("IncludeUnsupportedContentTypes", SP15CommonRes.label_IncludeUnsupportedContentTypes, SoType.Text);

        #endregion

        #region Document SmartObject

        /// <summary>
        /// Overwrite and OverwriteMinorVersion pass no marker set and have no "K2_Int_" prefix,
        /// unlike several document fields after them. Both are YesNo.
        /// </summary>
        public static readonly IPropertyDefinition Overwrite = PropertyDefinition.GetInstance("Overwrite", SP15CommonRes.label_OverwriteExistingFile, SoType.YesNo);
        public static readonly IPropertyDefinition OverwriteMinorVersion = PropertyDefinition.GetInstance("OverwriteMinorVersion", SP15CommonRes.label_OverwriteCurrentMinorVersion, SoType.YesNo);
        /// <summary>
        /// CreateNewVersion uses the system name "K2_Int_OverwriteOrUpdateVersion". So do
        /// OverwriteExistingDocument below and OverwriteOrUpdateVersion in the standard region. All
        /// three are YesNo with an InternalUse marker set, so choosing among them changes only the
        /// label that is shown. Editing the string here alone would break that sameness.
        /// </summary>
        public static readonly IPropertyDefinition CreateNewVersion = PropertyDefinition.GetInstance("K2_Int_OverwriteOrUpdateVersion", SP15CommonRes.label_CreateNewVersion, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// The system name "Exists" is shared with ListExists in the list region. The two YesNo
        /// fields differ only in their label resource.
        /// </summary>
        public static readonly IPropertyDefinition LibraryExists = PropertyDefinition.GetInstance("Exists", SP15CommonRes.label_LibraryExists, SoType.YesNo);
        /// <summary>
        /// VersionComments is Memo rather than Text and carries the InternalUse marker, in a set
        /// built fresh for this field.
        /// </summary>
        public static readonly IPropertyDefinition VersionComments = PropertyDefinition.GetInstance("K2_Int_VersionComments", SP15CommonRes.label_VersionComments, SoType.Memo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// Same system name, type and marker as CreateNewVersion; only the label resource differs.
        /// </summary>
        public static readonly IPropertyDefinition OverwriteExistingDocument = PropertyDefinition.GetInstance("K2_Int_OverwriteOrUpdateVersion", SP15CommonRes.label_OverwriteExistingDocument, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// The system name starts with an underscore, "_ModerationComments". It must be kept
        /// exactly as written wherever it is matched. The type is Memo.
        /// </summary>
        public static readonly IPropertyDefinition ModerationComments = PropertyDefinition.GetInstance("_ModerationComments", SP15CommonRes.label_ModerationComments, SoType.Memo);
        /// <summary>
        /// DocumentSetDescription is Memo. It is one of four Memo fields in the class, with
        /// VersionComments, ModerationComments and Description.
        /// </summary>
        public static readonly IPropertyDefinition DocumentSetDescription = PropertyDefinition.GetInstance("DocumentSetDescription", SP15CommonRes.label_DocumentSetDescription, SoType.Memo);
        #endregion

        #region ListEventReceiver SmartObject

        /// <summary>
        /// EventReceiverId is a Guid whose system name ends in upper-case "ID". Its label resource
        /// is label_ReceiverID, not a label named after the field.
        /// </summary>
        public static readonly IPropertyDefinition EventReceiverId = PropertyDefinition.GetInstance("EventReceiverID", SP15CommonRes.label_ReceiverID, SoType.Guid);
        public static readonly IPropertyDefinition EventReceiverName = PropertyDefinition.GetInstance("EventReceiverName", SP15CommonRes.label_EventReceiverName, SoType.Text);
        /// <summary>
        /// EventReceiverType is passed an explicit SoType.Text, as are most fields in this region.
        /// </summary>
        public static readonly IPropertyDefinition EventReceiverType = PropertyDefinition.GetInstance("EventReceiverType", SP15CommonRes.label_EventReceiverType, SoType.Text);
        /// <summary>
        /// RemoteReceiverTypes (plural) and RemoteReceiverType (singular, end of this region) are
        /// separate Text fields with separate labels. Their names differ by a single trailing
        /// letter.
        /// </summary>
        public static readonly IPropertyDefinition RemoteReceiverTypes = PropertyDefinition.GetInstance("RemoteReceiverTypes", SP15CommonRes.label_RemoteReceiverTypes, SoType.Text);
        /// <summary>
        /// HostId is a Guid whose system name is spelled "HostID".
        /// </summary>
        public static readonly IPropertyDefinition HostId = PropertyDefinition.GetInstance("HostID", SP15CommonRes.label_HostID, SoType.Guid);
        public static readonly IPropertyDefinition Synchronization = PropertyDefinition.GetInstance("Synchronization", SP15CommonRes.label_Synchronization, SoType.Text);
        /// <summary>
        /// SequenceNumber is the one Number field in the event receiver region.
        /// </summary>
        public static readonly IPropertyDefinition SequenceNumber = PropertyDefinition.GetInstance("SequenceNumber", SP15CommonRes.label_SequenceNumber, SoType.Number);
        public static readonly IPropertyDefinition ExtraData = PropertyDefinition.GetInstance("ExtraData", SP15CommonRes.label_ExtraData, SoType.Text);
        /// <summary>
        /// The system name spells the suffix in upper case, "RemoteEventReceiverURL", although the
        /// field name uses "Url". String comparison by ordinal treats the two spellings as
        /// different.
        /// </summary>
        public static readonly IPropertyDefinition RemoteEventReceiverUrl = PropertyDefinition.GetInstance("RemoteEventReceiverURL", SP15CommonRes.label_RemoteEventReceiverURL, SoType.Text);
        public static readonly IPropertyDefinition RemoteReceiverType = PropertyDefinition.GetInstance("RemoteReceiverType", SP15CommonRes.label_RemoteReceiverType, SoType.Text);

        #endregion

        #region Field SmartObject

        /// <summary>
        /// The field identifier is a Guid with system name "FieldID", in contrast to the textual
        /// FieldInternalName that follows.
        /// </summary>
        public static readonly IPropertyDefinition FieldId = PropertyDefinition.GetInstance("FieldID", SP15CommonRes.label_FieldID, SoType.Guid);
        public static readonly IPropertyDefinition FieldInternalName = PropertyDefinition.GetInstance("FieldInternalName", SP15CommonRes.label_FieldInternalName, SoType.Text);
        /// <summary>
        /// FieldDefaultValue uses the general label resource label_DefaultValue rather than one
        /// named after fields.
        /// </summary>
        public static readonly IPropertyDefinition FieldDefaultValue = PropertyDefinition.GetInstance("FieldDefaultValue", SP15CommonRes.label_DefaultValue, SoType.Text);
        public static readonly IPropertyDefinition FieldTypeAsString = PropertyDefinition.GetInstance("FieldTypeAsString", SP15CommonRes.label_FieldTypeAsString, SoType.Text);
        /// <summary>
        /// Fields is declared MultiValue. Only two fields in the class use that type; the other is
        /// Views.
        /// </summary>
        public static readonly IPropertyDefinition Fields = PropertyDefinition.GetInstance("Fields", SP15CommonRes.label_Fields, SoType.MultiValue);
        /// <summary>
        /// The system name is "FieldSmoType", not the field's own name.
        /// </summary>
        public static readonly IPropertyDefinition FieldSmartObjectType = PropertyDefinition.GetInstance("FieldSmoType", SP15CommonRes.label_FieldSmoType, SoType.Text);
        /// <summary>
        /// The system name is "SourceId". It is typed Text, not Guid, although other identifiers in
        /// the class are Guid or Number.
        /// </summary>
        public static readonly IPropertyDefinition FieldSourceId = PropertyDefinition.GetInstance("SourceId", SP15CommonRes.label_SourceId, SoType.Text);

        #endregion

        #region Group SmartObject

        /// <summary>
        /// GroupId and GroupIdLower pass "GroupID" and "groupID". They share the label
        /// label_GroupId and the Number type, and differ only in the case of the first letter.
        /// Under ordinal comparison these are two distinct strings.
        /// </summary>
        public static readonly IPropertyDefinition GroupId = PropertyDefinition.GetInstance("GroupID", SP15CommonRes.label_GroupId, SoType.Number);
        public static readonly IPropertyDefinition GroupIdLower = PropertyDefinition.GetInstance("groupID", SP15CommonRes.label_GroupId, SoType.Number);
        /// <summary>
        /// GroupIds is declared Text while the singular GroupId is Number. Several ids in one value
        /// are carried as one text value.
        /// </summary>
        public static readonly IPropertyDefinition GroupIds = PropertyDefinition.GetInstance("GroupIds", SP15CommonRes.label_GroupIds, SoType.Text);
        /// <summary>
        /// The system name begins with a lower-case letter, "groupTitle", like GroupIdLower.
        /// </summary>
        public static readonly IPropertyDefinition GroupTitle = PropertyDefinition.GetInstance("groupTitle", SP15CommonRes.label_GroupTitle, SoType.Text);
        /// <summary>
        /// GroupDisplayName is built by a call identical to the one for DisplayName in the role
        /// assignment region: same name "DisplayName", same label, no type and no marker set.
        /// </summary>
        public static readonly IPropertyDefinition GroupDisplayName = PropertyDefinition.GetInstance("DisplayName", SP15CommonRes.label_DisplayName, SoType.Text);
        /// <summary>
        /// The system name "AllowMembersEditMembership" is longer than the field name.
        /// OnlyAllowViewMembership below follows the same pattern.
        /// </summary>
        public static readonly IPropertyDefinition AllowEditMembership = PropertyDefinition.GetInstance("AllowMembersEditMembership", SP15CommonRes.label_AllowMembersEditMembership, SoType.YesNo);
        public static readonly IPropertyDefinition AllowRequestToJoin = PropertyDefinition.GetInstance("AllowRequestToJoin", SP15CommonRes.label_AllowRequestToJoin, SoType.YesNo);
        public static readonly IPropertyDefinition AutoAcceptRequestToJoin = PropertyDefinition.GetInstance("AutoAcceptRequestToJoin", SP15CommonRes.label_AutoAcceptRequestToJoin, SoType.YesNo);
        /// <summary>
        /// The three CanCurrentUser flags are YesNo. The field names match their system names
        /// exactly.
        /// </summary>
        public static readonly IPropertyDefinition CanCurrentUserEditMembership = PropertyDefinition.GetInstance("CanCurrentUserEditMembership", SP15CommonRes.label_CanCurrentUserEditMembership, SoType.YesNo);
        public static readonly IPropertyDefinition CanCurrentUserManageGroup = PropertyDefinition.GetInstance("CanCurrentUserManageGroup", SP15CommonRes.label_CanCurrentUserManageGroup, SoType.YesNo);
        public static readonly IPropertyDefinition CanCurrentUserViewMembership = PropertyDefinition.GetInstance("CanCurrentUserViewMembership", SP15CommonRes.label_CanCurrentUserViewMembership, SoType.YesNo);
        public static readonly IPropertyDefinition OnlyAllowViewMembership = PropertyDefinition.GetInstance("OnlyAllowMembersViewMembership", SP15CommonRes.label_OnlyAllowMembersViewMembership, SoType.YesNo);
        /// <summary>
        /// RequestToJoinLeaveEmailSetting is Text, not YesNo, among the group flags.
        /// </summary>
        public static readonly IPropertyDefinition RequestToJoinLeaveEmailSetting = PropertyDefinition.GetInstance("RequestToJoinLeaveEmailSetting", SP15CommonRes.label_RequestToJoinLeaveEmailSetting, SoType.Text);
        /// <summary>
        /// InGroup is a YesNo with no marker set.
        /// </summary>
        public static readonly IPropertyDefinition InGroup = PropertyDefinition.GetInstance("InGroup", SP15CommonRes.label_InGroup, SoType.YesNo);

        #endregion

        #region SecurityRoleAssignment SmartObject

        /// <summary>
        /// SiteUrl passes only the name and the label, so GetInstance is called without a SoType or
        /// a marker set, even though the name has the "K2_Int_" prefix. InternalListId and
        /// OverwriteExistingSmartObjects follow the same pattern.
        /// </summary>
        public static readonly IPropertyDefinition SiteUrl = PropertyDefinition.GetInstance("K2_Int_SiteUrl", SP15CommonRes.label_SiteUrl);
        /// <summary>
        /// InternalListId shares label_ListId with ListId in the list region. That field is a Guid
        /// named "ListId"; this one is untyped and named "K2_Int_ListId".
        /// </summary>
        public static readonly IPropertyDefinition InternalListId = PropertyDefinition.GetInstance("K2_Int_ListId", SP15CommonRes.label_ListId);
        public static readonly IPropertyDefinition OverwriteExistingSmartObjects = PropertyDefinition.GetInstance("K2_Int_OverwriteExistingSmartObjects", SP15CommonRes.label_OverwriteExistingSmartObjects);
        /// <summary>
        /// The named argument serviceProps skips the SoType parameter, so the SoType keeps its
        /// default while an InternalUse set is still passed. The next four fields are built the
        /// same way.
        /// </summary>
        public static readonly IPropertyDefinition SubSiteRelativeUrl = PropertyDefinition.GetInstance("K2_Int_SubSiteRelativeUrl", SP15CommonRes.label_SiteRelativeUrl, serviceProps: new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition UsersAndGroups = PropertyDefinition.GetInstance("K2_Int_UserAndOrGroup", SP15CommonRes.label_UserAndOrGroup, serviceProps: new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition PermissionLevel = PropertyDefinition.GetInstance("K2_Int_PermissionLevel", SP15CommonRes.label_PermissionLevel, serviceProps: new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// UsersAndGroupsDisplay and PermissionLevelDisplay pair with UsersAndGroups and
        /// PermissionLevel above. Each has the same name plus a "Display" suffix, its own label and
        /// the same InternalUse marker.
        /// </summary>
        public static readonly IPropertyDefinition UsersAndGroupsDisplay = PropertyDefinition.GetInstance("K2_Int_UserAndOrGroupDisplay", SP15CommonRes.label_UserAndOrGroupDisplay, serviceProps: new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition PermissionLevelDisplay = PropertyDefinition.GetInstance("K2_Int_PermissionLevelDisplay", SP15CommonRes.label_PermissionLevelDisplay, serviceProps: new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });

        #endregion

        #region Standard properties

        /// <summary>
        /// The four form URL fields carry the "K2_Int_" prefix but no marker set. In this class the
        /// InternalUse marker comes only from the set passed to GetInstance, not from the prefix.
        /// </summary>
        public static readonly IPropertyDefinition FormsUrlXml = PropertyDefinition.GetInstance("K2_Int_FormsUrlXml", SP15CommonRes.label_FormsUrlXml);
        public static readonly IPropertyDefinition NewFormUrl = PropertyDefinition.GetInstance("K2_Int_NewFormUrl", SP15CommonRes.label_NewFormUrl);
        public static readonly IPropertyDefinition EditFormUrl = PropertyDefinition.GetInstance("K2_Int_EditFormUrl", SP15CommonRes.label_EditFormUrl);
        public static readonly IPropertyDefinition DisplayFormUrl = PropertyDefinition.GetInstance("K2_Int_DisplayFormUrl", SP15CommonRes.label_DisplayFormUrl);
        /// <summary>
        /// CheckOutDocument is YesNo with InternalUse. Each new HashSet expression creates a
        /// separate set for its field, so this code shares no set between fields.
        /// </summary>
        public static readonly IPropertyDefinition CheckOutDocument = PropertyDefinition.GetInstance("K2_Int_CheckOutDocument", SP15CommonRes.label_CheckOutDocument, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// The Destination fields for folder path, list title, library title and site URL each have
        /// a Source counterpart just below. All eight are Text and carry InternalUse.
        /// </summary>
        public static readonly IPropertyDefinition DestinationFolderPath = PropertyDefinition.GetInstance("K2_Int_DestinationFolderPath", SP15CommonRes.label_DestinationFolder, SoType.Text, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition DestinationListTitle = PropertyDefinition.GetInstance("K2_Int_DestinationListTitle", SP15CommonRes.label_DestinationList, SoType.Text, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition DestinationLibraryTitle = PropertyDefinition.GetInstance("K2_Int_DestinationLibraryTitle", SP15CommonRes.label_DestinationLibrary, SoType.Text, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition DestinationSiteUrl = PropertyDefinition.GetInstance("K2_Int_DestinationSiteUrl", SP15CommonRes.label_DestinationSiteUrl, SoType.Text, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// The Source group mirrors the Destination group above in order, type and marker.
        /// </summary>
        public static readonly IPropertyDefinition SourceFolderPath = PropertyDefinition.GetInstance("K2_Int_SourceFolderPath", SP15CommonRes.label_SourceFolder, SoType.Text, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition SourceListTitle = PropertyDefinition.GetInstance("K2_Int_SourceListTitle", SP15CommonRes.label_SourceList, SoType.Text, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition SourceLibraryTitle = PropertyDefinition.GetInstance("K2_Int_SourceLibraryTitle", SP15CommonRes.label_SourceLibrary, SoType.Text, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition SourceSiteUrl = PropertyDefinition.GetInstance("K2_Int_SourceSiteUrl", SP15CommonRes.label_SourceSiteUrl, SoType.Text, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// FileLocation is Text with InternalUse. Its label resource, label_FileLocation, is also
        /// used by LinkFilename in the role assignment region.
        /// </summary>
        public static readonly IPropertyDefinition FileLocation = PropertyDefinition.GetInstance("K2_Int_FileLocation", SP15CommonRes.label_FileLocation, SoType.Text, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition NewName = PropertyDefinition.GetInstance("K2_Int_NewName", SP15CommonRes.label_NewName, SoType.Text, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// CheckInMinorVersion is YesNo but has no marker set, unlike the K2_Int_ flags around it.
        /// Its system name spells the middle part "Checkin" with a lower-case i.
        /// </summary>
        public static readonly IPropertyDefinition CheckInMinorVersion = PropertyDefinition.GetInstance("K2_Int_CheckinMinorVersion", SP15CommonRes.label_CheckInMinorVersion, SoType.YesNo);
        public static readonly IPropertyDefinition IgnoreConflicts = PropertyDefinition.GetInstance("K2_Int_IgnoreConflicts", SP15CommonRes.label_IgnoreConflicts, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// Recursive's set holds two markers, InternalUse and IncludeInItemReference. It is the
        /// only field in the class given IncludeInItemReference.
        /// </summary>
        public static readonly IPropertyDefinition Recursive = PropertyDefinition.GetInstance("K2_Int_Recursive", SP15CommonRes.label_Recursive, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse, ServicePropertyDefinitions.IncludeInItemReference });
        /// <summary>
        /// RetainCheckout has neither the "K2_Int_" prefix nor a marker set. It sits among prefixed
        /// InternalUse flags.
        /// </summary>
        public static readonly IPropertyDefinition RetainCheckout = PropertyDefinition.GetInstance("RetainCheckout", SP15CommonRes.label_RetainCheckOut, SoType.YesNo);
        /// <summary>
        /// RowLimit is the one Number field in this region that carries InternalUse.
        /// </summary>
        public static readonly IPropertyDefinition RowLimit = PropertyDefinition.GetInstance("K2_Int_RowLimit", SP15CommonRes.label_RowLimit, SoType.Number, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// The Ignore, ContinueIf, Delete and Use flags from here through IgnoreMissingItem are all
        /// YesNo with InternalUse, each in its own set.
        /// </summary>
        public static readonly IPropertyDefinition IgnoreMissingDocument = PropertyDefinition.GetInstance("K2_Int_IgnoreMissingDocument", SP15CommonRes.label_IgnoreMissingDocument, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition IgnoreEmptyPayload = PropertyDefinition.GetInstance("K2_Int_IgnoreEmptyPayload", SP15CommonRes.label_IgnoreEmptyPayLoad, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition ContinueIfCheckedOut = PropertyDefinition.GetInstance("K2_Int_ContinueIfCheckedOut", SP15CommonRes.label_ContinueIfCheckedOut, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition DeleteCheckedOutDocument = PropertyDefinition.GetInstance("K2_Int_DeleteCheckedOutDocument", SP15CommonRes.label_DeleteCheckedOutDocument, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// UseCheckedInVersion and UseCheckedOutVersion are two independent flags with separate
        /// names, labels and sets.
        /// </summary>
        public static readonly IPropertyDefinition UseCheckedInVersion = PropertyDefinition.GetInstance("K2_Int_UseCheckedInVersion", SP15CommonRes.label_UseCheckedInVersion, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition UseCheckedOutVersion = PropertyDefinition.GetInstance("K2_Int_UseCheckedOutVersion", SP15CommonRes.label_UseCheckedOutVersion, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        public static readonly IPropertyDefinition IgnoreMissingItem = PropertyDefinition.GetInstance("K2_Int_IgnoreMissingItem", SP15CommonRes.label_IgnoreMissingItem, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// LookupDisplayColumn and LookupDisplayColumnValue pass no SoType and carry InternalUse
        /// plus TextTypeAsString. They are the only two fields in the class with TextTypeAsString.
        /// </summary>
        public static readonly IPropertyDefinition LookupDisplayColumn = PropertyDefinition.GetInstance("K2_Int_LookupDisplayColumnName", SP15CommonRes.label_LookupDisplayColumnName, serviceProps: new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse, ServicePropertyDefinitions.TextTypeAsString });
        public static readonly IPropertyDefinition LookupDisplayColumnValue = PropertyDefinition.GetInstance("K2_Int_LookupDisplayColumnValue", SP15CommonRes.label_LookupDisplayColumnValue, serviceProps: new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse, ServicePropertyDefinitions.TextTypeAsString });
        /// <summary>
        /// InternalUserId and InternalGroupId are Number fields marked AllowMultiples together with
        /// UserSelectionMode or GroupSelectionMode. They are the only fields carrying any of these
        /// three markers, and despite the "K2_Int_" prefix neither has InternalUse.
        /// </summary>
        public static readonly IPropertyDefinition InternalUserId = PropertyDefinition.GetInstance("K2_Int_User_Id", SP15CommonRes.label_User, SoType.Number, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.UserSelectionMode, ServicePropertyDefinitions.AllowMultiples });
        public static readonly IPropertyDefinition InternalGroupId = PropertyDefinition.GetInstance("K2_Int_Group_Id", SP15CommonRes.label_Group, SoType.Number, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.GroupSelectionMode, ServicePropertyDefinitions.AllowMultiples });
        /// <summary>
        /// OverwriteOrUpdateVersion is the third field named "K2_Int_OverwriteOrUpdateVersion",
        /// after CreateNewVersion and OverwriteExistingDocument.
        /// </summary>
        public static readonly IPropertyDefinition OverwriteOrUpdateVersion = PropertyDefinition.GetInstance("K2_Int_OverwriteOrUpdateVersion", SP15CommonRes.label_OverwriteOrNewVersion, SoType.YesNo, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// ViewTitle passes only a name and a label.
        /// </summary>
        public static readonly IPropertyDefinition ViewTitle = PropertyDefinition.GetInstance("K2_Int_ViewTitle", SP15CommonRes.label_ViewTitle);
        /// <summary>
        /// The K2 user fields reuse the general label resources label_Name and label_DisplayName,
        /// which the Name and DisplayName fields also use. Only the "K2_Int_" system names set them
        /// apart.
        /// </summary>
        public static readonly IPropertyDefinition K2InternalUserName = PropertyDefinition.GetInstance("K2_Int_UserName", SP15CommonRes.label_Name);
        public static readonly IPropertyDefinition K2InternalUserDisplayName = PropertyDefinition.GetInstance("K2_Int_UserDisplayName", SP15CommonRes.label_DisplayName);
        public static readonly IPropertyDefinition K2InternalUserEmail = PropertyDefinition.GetInstance("K2_Int_UserEmail", SP15CommonRes.label_UserEmail);
        /// <summary>
        /// From here to K2InternalPath, the K2_Int_ term fields mirror the term fields in the role
        /// assignment region. Each pair has the same label resource and the same type, Guid for the
        /// ids and YesNo for the flags, and differs only by the name prefix. None of them carries
        /// InternalUse.
        /// </summary>
        public static readonly IPropertyDefinition K2InternalTermStoreId = PropertyDefinition.GetInstance("K2_Int_TermStoreId", SP15CommonRes.label_TermStoreId, SoType.Guid);
        public static readonly IPropertyDefinition K2InternalTermStoreName = PropertyDefinition.GetInstance("K2_Int_TermStoreName", SP15CommonRes.label_TermStoreName);
        public static readonly IPropertyDefinition K2InternalTermSetName = PropertyDefinition.GetInstance("K2_Int_TermSetName", SP15CommonRes.label_TermSetName);
        public static readonly IPropertyDefinition K2InternalTermId = PropertyDefinition.GetInstance("K2_Int_TermId", SP15CommonRes.label_TermId, SoType.Guid);
        public static readonly IPropertyDefinition K2InternalTermSetId = PropertyDefinition.GetInstance("K2_Int_TermSetId", SP15CommonRes.label_TermSetId, SoType.Guid);
        public static readonly IPropertyDefinition K2InternalLabel = PropertyDefinition.GetInstance("K2_Int_Label", SP15CommonRes.label_Label);
        public static readonly IPropertyDefinition K2InternalDefaultTerm = PropertyDefinition.GetInstance("K2_Int_DefaultTerm", SP15CommonRes.label_DefaultTerm, SoType.YesNo);
        public static readonly IPropertyDefinition K2InternalHasChildTerms = PropertyDefinition.GetInstance("K2_Int_HasChildTerms", SP15CommonRes.label_HasChildTerms, SoType.YesNo);
        /// <summary>
        /// K2InternalParentTermId is untyped while K2InternalTermId and K2InternalTermSetId are
        /// Guid. The non-prefixed ParentTermId is likewise untyped.
        /// </summary>
        public static readonly IPropertyDefinition K2InternalParentTermId = PropertyDefinition.GetInstance("K2_Int_ParentTermId", SP15CommonRes.label_ParentTermId);
        public static readonly IPropertyDefinition K2InternalParentTermLabel = PropertyDefinition.GetInstance("K2_Int_ParentTermLabel", SP15CommonRes.label_ParentTermLabel);
        public static readonly IPropertyDefinition K2InternalPath = PropertyDefinition.GetInstance("K2_Int_Path", SP15CommonRes.label_Path);

        #endregion

        #region SmartServerConfiguration SmartObject

        /// <summary>
        /// The configuration fields use underscores in several system names, such as
        /// "Solution_Designers" and "Application_Full_Control". Most of them pass no SoType.
        /// </summary>
        public static readonly IPropertyDefinition SolutionDesigners = PropertyDefinition.GetInstance("Solution_Designers", SP15CommonRes.label_SolutionDesigners);
        public static readonly IPropertyDefinition SolutionParticipants = PropertyDefinition.GetInstance("Solution_Participants", SP15CommonRes.label_SolutionParticipants);
        /// <summary>
        /// SmartFormsRuntimeFieldName and SmartFormsDesignerFieldName have the system names
        /// "SmartForms_Runtime" and "SmartForms_Designer". Their label resources carry a different
        /// prefix.
        /// </summary>
        public static readonly IPropertyDefinition SmartFormsRuntimeFieldName = PropertyDefinition.GetInstance("SmartForms_Runtime", SP15CommonRes.label_EnvLibSFRuntimeFieldName);
        public static readonly IPropertyDefinition SmartFormsDesignerFieldName = PropertyDefinition.GetInstance("SmartForms_Designer", SP15CommonRes.label_EnvLibSFDesignerFieldName);
        public static readonly IPropertyDefinition ApplicationFullControl = PropertyDefinition.GetInstance("Application_Full_Control", SP15CommonRes.label_K2ApplicationFullControl);
        public static readonly IPropertyDefinition ApplicationVersion = PropertyDefinition.GetInstance("Application_Version", SP15CommonRes.label_K2ApplicationVersion);
        /// <summary>
        /// SettingsListExists is one of the few typed fields in this region, YesNo.
        /// </summary>
        public static readonly IPropertyDefinition SettingsListExists = PropertyDefinition.GetInstance("SettingsListExists", SP15CommonRes.label_SettingsListExists, SoType.YesNo);
        /// <summary>
        /// The system name "SPServerVersion" differs from the field name SharePointServerVersion.
        /// </summary>
        public static readonly IPropertyDefinition SharePointServerVersion = PropertyDefinition.GetInstance("SPServerVersion", SP15CommonRes.label_ServerVersion);
        public static readonly IPropertyDefinition ListRelationshipType = PropertyDefinition.GetInstance("ListRelationshipType", SP15CommonRes.label_ListRelationshipType);
        /// <summary>
        /// HostServerConnectionString is an untyped field holding the connection string under that
        /// name.
        /// </summary>
        public static readonly IPropertyDefinition HostServerConnectionString = PropertyDefinition.GetInstance("HostServerConnectionString", SP15CommonRes.label_HostServerConnectionString);
        public static readonly IPropertyDefinition K2Label = PropertyDefinition.GetInstance("K2Label", SP15CommonRes.label_K2Label);
        public static readonly IPropertyDefinition K2FQN = PropertyDefinition.GetInstance("K2FQN", SP15CommonRes.label_K2FQN);
        public static readonly IPropertyDefinition K2Mail = PropertyDefinition.GetInstance("K2Mail", SP15CommonRes.label_K2Mail);
        public static readonly IPropertyDefinition SmartObjectSystemName = PropertyDefinition.GetInstance("SmartObjectSystemName", SP15CommonRes.label_SmartObjectSystemName);
        /// <summary>
        /// MethodDefinitionXml and ServiceObjectXml pass no SoType, so any XML they carry is typed
        /// by that default.
        /// </summary>
        public static readonly IPropertyDefinition MethodDefinitionXml = PropertyDefinition.GetInstance("MethodDefinitionXml", SP15CommonRes.label_MethodDefinitionXml);
        public static readonly IPropertyDefinition ServiceObjectXml = PropertyDefinition.GetInstance("ServiceObjectXml", SP15CommonRes.label_ServiceObjectXml);
        /// <summary>
        /// IsFormsGenerationSupported is YesNo.
        /// </summary>
        public static readonly IPropertyDefinition IsFormsGenerationSupported = PropertyDefinition.GetInstance("IsFormsGenerationSupported", SP15CommonRes.label_IsFormsGenerationSupported, SoType.YesNo);
        /// <summary>
        /// The system name is "JSONResult", upper case, while the field is JsonResult.
        /// </summary>
        public static readonly IPropertyDefinition JsonResult = PropertyDefinition.GetInstance("JSONResult", SP15CommonRes.label_JsonResult);
        public static readonly IPropertyDefinition ListSchemaHash = PropertyDefinition.GetInstance("ListSchemaHash", SP15CommonRes.label_ListSchemaHash);
        /// <summary>
        /// The URL fields in this region spell "URL" in upper case in their system names, for
        /// example "SmartForms_Runtime_URL", "Forms_Base_URL" and "K2AppSiteURL". RootSiteUrl is
        /// the exception.
        /// </summary>
        public static readonly IPropertyDefinition SmartFormsRuntimeUrl = PropertyDefinition.GetInstance("SmartForms_Runtime_URL", SP15CommonRes.label_SmartFormsRuntimeURL);
        public static readonly IPropertyDefinition FormsBaseUrl = PropertyDefinition.GetInstance("Forms_Base_URL", SP15CommonRes.label_K2ApplicationFormsBaseURL);
        public static readonly IPropertyDefinition K2AppSiteUrl = PropertyDefinition.GetInstance("K2AppSiteURL", SP15CommonRes.label_K2AppSiteUrl);
        public static readonly IPropertyDefinition RootSiteUrl = PropertyDefinition.GetInstance("RootSiteUrl", SP15CommonRes.label_RootSiteURL);
        /// <summary>
        /// Result uses the plain system name "Result" with no type.
        /// </summary>
        public static readonly IPropertyDefinition Result = PropertyDefinition.GetInstance("Result", SP15CommonRes.label_Result);
        /// <summary>
        /// SiteCollectionUrl's system name is "SiteCollectionURL". Like the other configuration
        /// URLs it is untyped.
        /// </summary>
        public static readonly IPropertyDefinition SiteCollectionUrl = PropertyDefinition.GetInstance("SiteCollectionURL", SP15CommonRes.label_SiteCollectionURL);
        public static readonly IPropertyDefinition K2Url = PropertyDefinition.GetInstance("K2URL", SP15CommonRes.label_K2URL);
        /// <summary>
        /// CheckK2Url is YesNo, while K2Url on the line above is untyped.
        /// </summary>
        public static readonly IPropertyDefinition CheckK2Url = PropertyDefinition.GetInstance("CheckK2URL", SP15CommonRes.label_CheckK2URL, SoType.YesNo);
        /// <summary>
        /// DefaultServer reuses the system name "IsDefault" from the content type region, with the
        /// label resource label_DefaultServer.
        /// </summary>
        public static readonly IPropertyDefinition DefaultServer = PropertyDefinition.GetInstance("IsDefault", SP15CommonRes.label_DefaultServer, SoType.YesNo);
        /// <summary>
        /// AppProductId is a Guid.
        /// </summary>
        public static readonly IPropertyDefinition AppProductId = PropertyDefinition.GetInstance("AppProductId", SP15CommonRes.label_AppProductId, SoType.Guid);
        /// <summary>
        /// The system name shortens the field name to "SiteColl_AutoActivate". It is YesNo.
        /// </summary>
        public static readonly IPropertyDefinition SiteCollectionAutoActivate = PropertyDefinition.GetInstance("SiteColl_AutoActivate", SP15CommonRes.label_SiteCollAutoActivate, SoType.YesNo);

        #endregion

        #region SharePointListReference SmartObject

        /// <summary>
        /// ListId is a Guid named "ListId", distinct from InternalListId, which is named
        /// "K2_Int_ListId" and untyped but shares this label.
        /// </summary>
        public static readonly IPropertyDefinition ListId = PropertyDefinition.GetInstance("ListId", SP15CommonRes.label_ListId, SoType.Guid);
        /// <summary>
        /// ListTemplate and ListTemplateId pass no type, while ListTemplateTypeKind in the feature
        /// region is Number.
        /// </summary>
        public static readonly IPropertyDefinition ListTemplate = PropertyDefinition.GetInstance("ListTemplate", SP15CommonRes.label_ListTemplate);
        public static readonly IPropertyDefinition ListTemplateId = PropertyDefinition.GetInstance("ListTemplateId", SP15CommonRes.label_ListTemplateId);
        /// <summary>
        /// BaseType and ListBaseType share label_BaseType. ListBaseTypeId's system name is
        /// "BaseTypeId", without the "List" prefix.
        /// </summary>
        public static readonly IPropertyDefinition BaseType = PropertyDefinition.GetInstance("BaseType", SP15CommonRes.label_BaseType);
        public static readonly IPropertyDefinition ListBaseType = PropertyDefinition.GetInstance("ListBaseType", SP15CommonRes.label_BaseType);
        public static readonly IPropertyDefinition ListBaseTypeId = PropertyDefinition.GetInstance("BaseTypeId", SP15CommonRes.label_BaseTypeId);
        public static readonly IPropertyDefinition ParentWebTitle = PropertyDefinition.GetInstance("ParentWebTitle", SP15CommonRes.label_ParentWebTitle);
        public static readonly IPropertyDefinition ParentWebUrl = PropertyDefinition.GetInstance("ParentWebUrl", SP15CommonRes.label_ParentWebUrl);
        /// <summary>
        /// ListParentWebUrl and ParentWebUrl have different system names and different label
        /// resources.
        /// </summary>
        public static readonly IPropertyDefinition ListParentWebUrl = PropertyDefinition.GetInstance("ListParentWebUrl", SP15CommonRes.label_ListParentWebURL);
        public static readonly IPropertyDefinition RootFolderName = PropertyDefinition.GetInstance("RootFolderName", SP15CommonRes.label_RootFolderName);
        /// <summary>
        /// ServerRelativeUrl and ListServerRelativeUrl are both untyped. They differ by the "List"
        /// prefix and their labels.
        /// </summary>
        public static readonly IPropertyDefinition ServerRelativeUrl = PropertyDefinition.GetInstance("ServerRelativeUrl", SP15CommonRes.label_ServerRelativeUrl);
        public static readonly IPropertyDefinition ListServerRelativeUrl = PropertyDefinition.GetInstance("ListServerRelativeUrl", SP15CommonRes.label_ListServerRelativeUrl);
        /// <summary>
        /// AllowContentTypes and ContentTypesEnabled are YesNo. ContentTypesEnabled is distinct
        /// from ListContentTypesEnabled in the content type region.
        /// </summary>
        public static readonly IPropertyDefinition AllowContentTypes = PropertyDefinition.GetInstance("AllowContentTypes", SP15CommonRes.label_AllowContentTypes, SoType.YesNo);
        public static readonly IPropertyDefinition ContentTypesEnabled = PropertyDefinition.GetInstance("ContentTypesEnabled", SP15CommonRes.label_ContentTypesEnabled, SoType.YesNo);
        /// <summary>
        /// AttachmentsEnabled ("EnableAttachments") and ListAttachmentsEnabled
        /// ("ListEnableAttachments") share label_ListAttachmentsEnabled, so they display the same
        /// label.
        /// </summary>
        public static readonly IPropertyDefinition AttachmentsEnabled = PropertyDefinition.GetInstance("EnableAttachments", SP15CommonRes.label_ListAttachmentsEnabled, SoType.YesNo);
        public static readonly IPropertyDefinition ListAttachmentsEnabled = PropertyDefinition.GetInstance("ListEnableAttachments", SP15CommonRes.label_ListAttachmentsEnabled, SoType.YesNo);
        /// <summary>
        /// The Enable flags reverse the word order: the field names end in "Enabled", while the
        /// system names begin with "Enable".
        /// </summary>
        public static readonly IPropertyDefinition FolderCreationEnabled = PropertyDefinition.GetInstance("EnableFolderCreation", SP15CommonRes.label_EnableFolderCreation, SoType.YesNo);
        public static readonly IPropertyDefinition MinorVersionsEnabled = PropertyDefinition.GetInstance("EnableMinorVersions", SP15CommonRes.label_EnableMinorVersions, SoType.YesNo);
        public static readonly IPropertyDefinition ModerationEnabled = PropertyDefinition.GetInstance("EnableModeration", SP15CommonRes.label_EnableModeration, SoType.YesNo);
        public static readonly IPropertyDefinition VersioningEnabled = PropertyDefinition.GetInstance("EnableVersioning", SP15CommonRes.label_EnableVersioning, SoType.YesNo);
        /// <summary>
        /// The field is NoCrawlEnabled, but the system name is just "NoCrawl".
        /// </summary>
        public static readonly IPropertyDefinition NoCrawlEnabled = PropertyDefinition.GetInstance("NoCrawl", SP15CommonRes.label_NoCrawl, SoType.YesNo);
        public static readonly IPropertyDefinition DataSource = PropertyDefinition.GetInstance("DataSource", SP15CommonRes.label_DataSource);
        public static readonly IPropertyDefinition IsSiteAssetsLibrary = PropertyDefinition.GetInstance("IsSiteAssetsLibrary", SP15CommonRes.label_IsSiteAssetsLibrary, SoType.YesNo);
        public static readonly IPropertyDefinition IsApplicationList = PropertyDefinition.GetInstance("IsApplicationList", SP15CommonRes.label_IsApplicationList, SoType.YesNo);
        public static readonly IPropertyDefinition IsCatalog = PropertyDefinition.GetInstance("IsCatalog", SP15CommonRes.label_IsCatalog, SoType.YesNo);
        /// <summary>
        /// IsListSupported uses the label resource label_Is_Supported.
        /// </summary>
        public static readonly IPropertyDefinition IsListSupported = PropertyDefinition.GetInstance("IsListSupported", SP15CommonRes.label_Is_Supported, SoType.YesNo);
        /// <summary>
        /// ListExists shares the system name "Exists" with LibraryExists. Only the label resource
        /// differs.
        /// </summary>
        public static readonly IPropertyDefinition ListExists = PropertyDefinition.GetInstance("Exists", SP15CommonRes.label_ListExists, SoType.YesNo);
        /// <summary>
        /// EntityTypeName and ListEntityTypeName both pass "EntityTypeName" and differ only in
        /// label. In the other List-prefixed pairs in this region the system name also carries the
        /// prefix.
        /// </summary>
        public static readonly IPropertyDefinition EntityTypeName = PropertyDefinition.GetInstance("EntityTypeName", SP15CommonRes.label_EntityTypeName);
        public static readonly IPropertyDefinition ListEntityTypeName = PropertyDefinition.GetInstance("EntityTypeName", SP15CommonRes.label_ListEntityTypeName);
        public static readonly IPropertyDefinition SchemaXml = PropertyDefinition.GetInstance("SchemaXml", SP15CommonRes.label_SchemaXml);
        /// <summary>
        /// The system name is "Readonly", with a lower-case o, while the field is ReadOnly.
        /// </summary>
        public static readonly IPropertyDefinition ReadOnly = PropertyDefinition.GetInstance("Readonly", SP15CommonRes.label_ReadOnly, SoType.YesNo);
        /// <summary>
        /// Created is the only DateTime field in the class that carries InternalUse.
        /// </summary>
        public static readonly IPropertyDefinition Created = PropertyDefinition.GetInstance("Created", SP15CommonRes.label_Created, SoType.DateTime, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });
        /// <summary>
        /// Folder and Value are untyped, with generic system names.
        /// </summary>
        public static readonly IPropertyDefinition Folder = PropertyDefinition.GetInstance("Folder", SP15CommonRes.label_Folder);
        public static readonly IPropertyDefinition Value = PropertyDefinition.GetInstance("Value", SP15CommonRes.label_Value);
        /// <summary>
        /// UseExistingList and UseExistingLibrary are YesNo flags without markers.
        /// </summary>
        public static readonly IPropertyDefinition UseExistingList = PropertyDefinition.GetInstance("UseExistingList", SP15CommonRes.label_UseExistingList, SoType.YesNo);
        public static readonly IPropertyDefinition UseExistingLibrary = PropertyDefinition.GetInstance("UseExistingLibrary", SP15CommonRes.label_UseExistingLibrary, SoType.YesNo);
        /// <summary>
        /// IgnoreMissingList and IgnoreMissingLibrary have neither the "K2_Int_" prefix nor
        /// InternalUse, unlike IgnoreMissingItem and IgnoreMissingDocument. IgnoreMissingList's
        /// label resource is label_ContinueIfListNotFound.
        /// </summary>
        public static readonly IPropertyDefinition IgnoreMissingList = PropertyDefinition.GetInstance("IgnoreMissingList", SP15CommonRes.label_ContinueIfListNotFound, SoType.YesNo);
        public static readonly IPropertyDefinition IgnoreMissingLibrary = PropertyDefinition.GetInstance("IgnoreMissingLibrary", SP15CommonRes.label_ignoreMissingLibrary, SoType.YesNo);
        /// <summary>
        /// DefaultContentApprovalWorkflowId is a Guid. DraftVersionVisibility after it is untyped.
        /// </summary>
        public static readonly IPropertyDefinition DefaultContentApprovalWorkflowId = PropertyDefinition.GetInstance("DefaultContentApprovalWorkflowId", SP15CommonRes.label_DefaultContentApprovalWorkflowId, SoType.Guid);
        public static readonly IPropertyDefinition DraftVersionVisibility = PropertyDefinition.GetInstance("DraftVersionVisibility", SP15CommonRes.label_DraftVersionVisibility);
        public static readonly IPropertyDefinition ForceCheckout = PropertyDefinition.GetInstance("ForceCheckout", SP15CommonRes.label_ForceCheckout, SoType.YesNo);
        public static readonly IPropertyDefinition HasExternalDataSource = PropertyDefinition.GetInstance("HasExternalDataSource", SP15CommonRes.label_HasExternalDataSource, SoType.YesNo);
        /// <summary>
        /// ItemCount is Number. The two LastItem dates that follow are DateTime.
        /// </summary>
        public static readonly IPropertyDefinition ItemCount = PropertyDefinition.GetInstance("ItemCount", SP15CommonRes.label_ItemCount, SoType.Number);
        public static readonly IPropertyDefinition LastItemDeletedDate = PropertyDefinition.GetInstance("LastItemDeletedDate", SP15CommonRes.label_LastItemDeletedDate, SoType.DateTime);
        public static readonly IPropertyDefinition LastItemModifiedDate = PropertyDefinition.GetInstance("LastItemModifiedDate", SP15CommonRes.label_LastItemModifiedDate, SoType.DateTime);
        /// <summary>
        /// MultipleDataList is YesNo. TemplateFeatureId after it is a Guid.
        /// </summary>
        public static readonly IPropertyDefinition MultipleDataList = PropertyDefinition.GetInstance("MultipleDataList", SP15CommonRes.label_MultipleDataList, SoType.YesNo);
        public static readonly IPropertyDefinition TemplateFeatureId = PropertyDefinition.GetInstance("TemplateFeatureId", SP15CommonRes.label_TemplateFeatureId, SoType.Guid);
        /// <summary>
        /// Views is the second of the class's two MultiValue fields, with Fields.
        /// </summary>
        public static readonly IPropertyDefinition Views = PropertyDefinition.GetInstance("Views", SP15CommonRes.label_Views, SoType.MultiValue);
        /// <summary>
        /// WorkflowAssociationIds passes no type, unlike GroupIds, which passes Text explicitly.
        /// </summary>
        public static readonly IPropertyDefinition WorkflowAssociationIds = PropertyDefinition.GetInstance("WorkflowAssociationIds", SP15CommonRes.label_WorkflowAssociationIds);
        public static readonly IPropertyDefinition EntityPropertyName = PropertyDefinition.GetInstance("EntityPropertyName", SP15CommonRes.label_EntityPropertyName);
        public static readonly IPropertyDefinition MetaDataXml = PropertyDefinition.GetInstance("MetaDataXml", SP15CommonRes.label_MetaDataXml);

        #endregion

        #region SharePointItemReference SmartObject

        /// <summary>
        /// The SpecifiedProperties fields use label resources whose names end in "Description".
        /// </summary>
        public static readonly IPropertyDefinition SpecifiedProperties = PropertyDefinition.GetInstance("SpecifiedProperties", SP15CommonRes.label_SpecifiedInputPropertiesDescription);
        public static readonly IPropertyDefinition SpecifiedReturnProperties = PropertyDefinition.GetInstance("SpecifiedReturnProperties", SP15CommonRes.label_SpecifiedReturnProperties);
        /// <summary>
        /// SpecifiedPropertiesByIdOrTitle and its Value counterpart form a pair. They differ by the
        /// "Value" suffix in both the name and the label.
        /// </summary>
        public static readonly IPropertyDefinition SpecifiedPropertiesByIdOrTitle = PropertyDefinition.GetInstance("SpecifiedPropertiesByIdOrTitle", SP15CommonRes.label_SpecifiedInputPropertiesByIdOrTitleDescription);
        public static readonly IPropertyDefinition SpecifiedPropertiesByIdOrTitleValue = PropertyDefinition.GetInstance("SpecifiedPropertiesByIdOrTitleValue", SP15CommonRes.label_SpecifiedInputPropertiesByIdOrTitleValueDescription);
        /// <summary>
        /// RebuildListFieldCache is YesNo.
        /// </summary>
        public static readonly IPropertyDefinition RebuildListFieldCache = PropertyDefinition.GetInstance("RebuildListFieldCache", SP15CommonRes.label_RebuildListFieldCache, SoType.YesNo);
        /// <summary>
        /// The Default form URL fields are untyped and have names distinct from the K2_Int_
        /// NewFormUrl, EditFormUrl and DisplayFormUrl fields in the standard region.
        /// </summary>
        public static readonly IPropertyDefinition DefaultDisplayFormUrl = PropertyDefinition.GetInstance("DefaultDisplayFormUrl", SP15CommonRes.label_DefaultDisplayFormUrl);
        public static readonly IPropertyDefinition DefaultEditFormUrl = PropertyDefinition.GetInstance("DefaultEditFormUrl", SP15CommonRes.label_DefaultEditFormUrl);
        public static readonly IPropertyDefinition DefaultNewFormUrl = PropertyDefinition.GetInstance("DefaultNewFormUrl", SP15CommonRes.label_DefaultNewFormUrl);
        public static readonly IPropertyDefinition DocumentTemplateUrl = PropertyDefinition.GetInstance("DocumentTemplateUrl", SP15CommonRes.label_DocumentTemplateUrl);
        /// <summary>
        /// ListRecycleBinGuid and LibraryRecycleBinGuid are Guids that share label_RecycleBinGuid.
        /// RecycleBinItemId and RecycleBinGuid use the same label, so four fields display it.
        /// </summary>
        public static readonly IPropertyDefinition ListRecycleBinGuid = PropertyDefinition.GetInstance("ListRecycleBinGuid", SP15CommonRes.label_RecycleBinGuid, SoType.Guid);
        public static readonly IPropertyDefinition LibraryRecycleBinGuid = PropertyDefinition.GetInstance("LibraryRecycleBinGuid", SP15CommonRes.label_RecycleBinGuid, SoType.Guid);
        /// <summary>
        /// The field named ListItemIdWithoutInternalUse has the system name "ListItemId" and no
        /// marker. The field named ListItemId has the system name "K2_Int_ListItemId" and
        /// InternalUse. Picking by field name and picking by system name thus lead to opposite
        /// fields.
        /// </summary>
        public static readonly IPropertyDefinition ListItemIdWithoutInternalUse = PropertyDefinition.GetInstance("ListItemId", SP15CommonRes.label_ListItemId, SoType.Number);
        public static readonly IPropertyDefinition ListItemId = PropertyDefinition.GetInstance("K2_Int_ListItemId", SP15CommonRes.label_ListItemId, SoType.Number, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });

        #endregion

        #region SharePointFeatureReference SmartObject

        /// <summary>
        /// FeatureId is a Guid. ListTemplateTypeKind after it is Number.
        /// </summary>
        public static readonly IPropertyDefinition FeatureId = PropertyDefinition.GetInstance("FeatureId", SP15CommonRes.label_FeatureId, SoType.Guid);
        public static readonly IPropertyDefinition ListTemplateTypeKind = PropertyDefinition.GetInstance("ListTemplateTypeKind", SP15CommonRes.label_ListTemplateTypeKind, SoType.Number);
        /// <summary>
        /// IsCustomTemplate and IsLibraryTemplate are YesNo.
        /// </summary>
        public static readonly IPropertyDefinition IsCustomTemplate = PropertyDefinition.GetInstance("IsCustomTemplate", SP15CommonRes.label_IsCustomTemplate, SoType.YesNo);
        public static readonly IPropertyDefinition IsLibraryTemplate = PropertyDefinition.GetInstance("IsLibraryTemplate", SP15CommonRes.label_IsLibraryTemplate, SoType.YesNo);

        #endregion

        #region SharePointRecycleBinItemReference SmartObject

        /// <summary>
        /// AllowsFolderCreation, Unique and Creatable are YesNo flags without markers.
        /// </summary>
        public static readonly IPropertyDefinition AllowsFolderCreation = PropertyDefinition.GetInstance("AllowsFolderCreation", SP15CommonRes.label_AllowsFolderCreation, SoType.YesNo);
        public static readonly IPropertyDefinition Unique = PropertyDefinition.GetInstance("Unique", SP15CommonRes.label_Unique, SoType.YesNo);
        public static readonly IPropertyDefinition Creatable = PropertyDefinition.GetInstance("Creatable", SP15CommonRes.label_Creatable, SoType.YesNo);
        /// <summary>
        /// InternalName, LeafName and DeletedBy pass no type. DeletedDate is DateTime.
        /// </summary>
        public static readonly IPropertyDefinition InternalName = PropertyDefinition.GetInstance("InternalName", SP15CommonRes.label_InternalName);
        public static readonly IPropertyDefinition LeafName = PropertyDefinition.GetInstance("LeafName", SP15CommonRes.label_RecycleBinItemLeafName);
        public static readonly IPropertyDefinition DeletedBy = PropertyDefinition.GetInstance("DeletedBy", SP15CommonRes.label_RecycleBinItemDeletedBy);
        public static readonly IPropertyDefinition DeletedDate = PropertyDefinition.GetInstance("DeletedDate", SP15CommonRes.label_RecycleBinItemDeletedDate, SoType.DateTime);
        /// <summary>
        /// RecycleBinItemId and RecycleBinGuid, in the role assignment region, both use
        /// "K2_Int_RecycleBinGuid" and Guid. Only RecycleBinItemId carries InternalUse, so the two
        /// differ by that marker alone.
        /// </summary>
        public static readonly IPropertyDefinition RecycleBinItemId = PropertyDefinition.GetInstance("K2_Int_RecycleBinGuid", SP15CommonRes.label_RecycleBinGuid, SoType.Guid, new HashSet<IServicePropertyDefinition> { ServicePropertyDefinitions.InternalUse });

        #endregion

        #region SharePointRoleDefinition SmartObject

        /// <summary>
        /// The system name is "Basepermission", with a lower-case p, while the label resource is
        /// label_BasePermissions.
        /// </summary>
        public static readonly IPropertyDefinition Basepermission = PropertyDefinition.GetInstance("Basepermission", SP15CommonRes.label_BasePermissions);
        /// <summary>
        /// Order is Number. Permission after it is untyped.
        /// </summary>
        public static readonly IPropertyDefinition Order = PropertyDefinition.GetInstance("Order", SP15CommonRes.label_Order, SoType.Number);
        public static readonly IPropertyDefinition Permission = PropertyDefinition.GetInstance("Permission", SP15CommonRes.label_Permission);

        #endregion

        #region SharePointRoleAssignment SmartObject

        /// <summary>
        /// Id, GuidId and StringId all use the name "Id" and the label label_Id. They differ only
        /// in type: Number, Guid, and the default. UserSmartObjectId, further down, is a fourth
        /// field named "Id".
        /// </summary>
        public static readonly IPropertyDefinition Id = PropertyDefinition.GetInstance("Id", SP15CommonRes.label_Id, SoType.Number);
        public static readonly IPropertyDefinition GuidId = PropertyDefinition.GetInstance("Id", SP15CommonRes.label_Id, SoType.Guid);
        public static readonly IPropertyDefinition StringId = PropertyDefinition.GetInstance("Id", SP15CommonRes.label_Id);
        /// <summary>
        /// Title shares the system name "Title" with UserTitlePlain, which uses label_UserTitle.
        /// </summary>
        public static readonly IPropertyDefinition Title = PropertyDefinition.GetInstance("Title", SP15CommonRes.label_Title);
        /// <summary>
        /// DisplayName is built by a call identical to the one for GroupDisplayName.
        /// </summary>
        public static readonly IPropertyDefinition DisplayName = PropertyDefinition.GetInstance("DisplayName", SP15CommonRes.label_DisplayName);
        public static readonly IPropertyDefinition FormTitle = PropertyDefinition.GetInstance("FormTitle", SP15CommonRes.label_FormTitle);
        public static readonly IPropertyDefinition LoadActionMethod = PropertyDefinition.GetInstance("LoadActionMethod", SP15CommonRes.label_LoadActionMethod);
        /// <summary>
        /// The two SmOMethodSystemName fields are untyped. Their system names match their field
        /// names.
        /// </summary>
        public static readonly IPropertyDefinition EditOrDisplayFormSmOMethodSystemName = PropertyDefinition.GetInstance("EditOrDisplayFormSmOMethodSystemName", SP15CommonRes.label_EditOrDisplayFormSmOMethodSystemName);
        public static readonly IPropertyDefinition NewFormSmOMethodSystemName = PropertyDefinition.GetInstance("NewFormSmOMethodSystemName", SP15CommonRes.label_NewFormSmOMethodSystemName);
        /// <summary>
        /// Name uses label_Name, as does K2InternalUserName.
        /// </summary>
        public static readonly IPropertyDefinition Name = PropertyDefinition.GetInstance("Name", SP15CommonRes.label_Name);
        /// <summary>
        /// Description is Memo, while most textual fields in this region are untyped.
        /// </summary>
        public static readonly IPropertyDefinition Description = PropertyDefinition.GetInstance("Description", SP15CommonRes.label_Description, SoType.Memo);
        public static readonly IPropertyDefinition Url = PropertyDefinition.GetInstance("Url", SP15CommonRes.label_Url);
        public static readonly IPropertyDefinition RelativeUrl = PropertyDefinition.GetInstance("RelativeUrl", SP15CommonRes.label_RelativeUrl);
        public static readonly IPropertyDefinition ImageUrl = PropertyDefinition.GetInstance("ImageUrl", SP15CommonRes.label_ImageUrl);
        /// <summary>
        /// PrincipalType is untyped.
        /// </summary>
        public static readonly IPropertyDefinition PrincipalType = PropertyDefinition.GetInstance("PrincipalType", SP15CommonRes.label_PrincipalType);
        /// <summary>
        /// Hidden and IsHidden are YesNo and share label_Hidden. They differ only in their system
        /// names.
        /// </summary>
        public static readonly IPropertyDefinition Hidden = PropertyDefinition.GetInstance("Hidden", SP15CommonRes.label_Hidden, SoType.YesNo);
        public static readonly IPropertyDefinition IsHidden = PropertyDefinition.GetInstance("IsHidden", SP15CommonRes.label_Hidden, SoType.YesNo);
        public static readonly IPropertyDefinition OnQuickLaunch = PropertyDefinition.GetInstance("OnQuickLaunch", SP15CommonRes.label_OnQuickLaunch, SoType.YesNo);
        /// <summary>
        /// File uses label_File with no type. FileLeafRef shares that label but is declared Image,
        /// the only Image field in the class.
        /// </summary>
        public static readonly IPropertyDefinition File = PropertyDefinition.GetInstance("File", SP15CommonRes.label_File);
        public static readonly IPropertyDefinition IgnoreIfExist = PropertyDefinition.GetInstance("IgnoreIfExist", SP15CommonRes.label_IgnoreIfExist, SoType.YesNo);
        /// <summary>
        /// SharePointTimeZone passes SoType.Text explicitly under the system name
        /// "SharePoint_TimeZone". LocaleId after it is Number.
        /// </summary>
        public static readonly IPropertyDefinition SharePointTimeZone = PropertyDefinition.GetInstance("SharePoint_TimeZone", SP15CommonRes.label_SharePointTimeZone, SoType.Text);
        public static readonly IPropertyDefinition LocaleId = PropertyDefinition.GetInstance("LocaleId", SP15CommonRes.label_LocaleId, SoType.Number);
        public static readonly IPropertyDefinition FileLeafRef = PropertyDefinition.GetInstance("FileLeafRef", SP15CommonRes.label_File, SoType.Image);
        /// <summary>
        /// LinkFilename reuses label_FileLocation, the label of the K2_Int_ FileLocation field,
        /// under a different name and with no type or marker.
        /// </summary>
        public static readonly IPropertyDefinition LinkFilename = PropertyDefinition.GetInstance("LinkFilename", SP15CommonRes.label_FileLocation);
        /// <summary>
        /// RecycleBinGuid shares "K2_Int_RecycleBinGuid" and Guid with RecycleBinItemId but passes
        /// no marker set.
        /// </summary>
        public static readonly IPropertyDefinition RecycleBinGuid = PropertyDefinition.GetInstance("K2_Int_RecycleBinGuid", SP15CommonRes.label_RecycleBinGuid, SoType.Guid);
        /// <summary>
        /// The SharePoint "_UIVersionString" field is declared Text, so a version such as "1.10"
        /// is carried as written.
        /// </summary>
        public static readonly IPropertyDefinition Version = PropertyDefinition.GetInstance("_UIVersionString", SP15CommonRes.label_Version, SoType.Text);
        /// <summary>
        /// SiteId is a Guid. WebTemplate after it is untyped.
        /// </summary>
        public static readonly IPropertyDefinition SiteId = PropertyDefinition.GetInstance("SiteId", SP15CommonRes.label_SiteID, SoType.Guid);
        public static readonly IPropertyDefinition WebTemplate = PropertyDefinition.GetInstance("WebTemplate", SP15CommonRes.label_WebTemplate);
        /// <summary>
        /// InheritPermissions and the parent link bar flags are YesNo without markers.
        /// </summary>
        public static readonly IPropertyDefinition InheritPermissions = PropertyDefinition.GetInstance("InheritPermissions", SP15CommonRes.label_InheritPermissions, SoType.YesNo);
        public static readonly IPropertyDefinition DisplayOnParentQuickLaunch = PropertyDefinition.GetInstance("DisplayOnParentQuickLaunch", SP15CommonRes.label_DisplayOnParentQuickLaunch, SoType.YesNo);
        public static readonly IPropertyDefinition DisplayOnParentTopLinkBar = PropertyDefinition.GetInstance("DisplayOnParentTopLinkBar", SP15CommonRes.label_DisplayOnParentTopLinkBar, SoType.YesNo);
        public static readonly IPropertyDefinition UseParentTopLinkBar = PropertyDefinition.GetInstance("UseParentTopLinkBar", SP15CommonRes.label_UseParentTopLinkBar, SoType.YesNo);
        /// <summary>
        /// IgnoreMissingSubSite's label resource is label_ContinueIfSubSiteNotFound, matching the
        /// pattern of IgnoreMissingList.
        /// </summary>
        public static readonly IPropertyDefinition IgnoreMissingSubSite = PropertyDefinition.GetInstance("IgnoreMissingSubSite", SP15CommonRes.label_ContinueIfSubSiteNotFound, SoType.YesNo);
        public static readonly IPropertyDefinition ReturnActivatedSitesOnly = PropertyDefinition.GetInstance("ReturnActivatedSitesOnly", SP15CommonRes.label_ReturnActivatedSitesOnly, SoType.YesNo);
        public static readonly IPropertyDefinition DisplayCategory = PropertyDefinition.GetInstance("DisplayCategory", SP15CommonRes.label_DisplayCategory);
        /// <summary>
        /// IsRootWebOnly and IsSubWebOnly are YesNo. Their label resources drop the "Is".
        /// </summary>
        public static readonly IPropertyDefinition IsRootWebOnly = PropertyDefinition.GetInstance("IsRootWebOnly", SP15CommonRes.label_RootWebOnly, SoType.YesNo);
        public static readonly IPropertyDefinition IsSubWebOnly = PropertyDefinition.GetInstance("IsSubWebOnly", SP15CommonRes.label_SubWebOnly, SoType.YesNo);
        /// <summary>
        /// These term fields are the non-prefixed counterparts of the K2_Int_ term fields in the
        /// standard region, with matching labels and types.
        /// </summary>
        public static readonly IPropertyDefinition TermId = PropertyDefinition.GetInstance("TermId", SP15CommonRes.label_TermId, SoType.Guid);
        public static readonly IPropertyDefinition TermSetId = PropertyDefinition.GetInstance("TermSetId", SP15CommonRes.label_TermSetId, SoType.Guid);
        public static readonly IPropertyDefinition TermSetName = PropertyDefinition.GetInstance("TermSetName", SP15CommonRes.label_TermSetName);
        public static readonly IPropertyDefinition TermStoreId = PropertyDefinition.GetInstance("TermStoreId", SP15CommonRes.label_TermStoreId, SoType.Guid);
        /// <summary>
        /// TermGroupId and TermGroupName have no K2_Int_ counterpart in the standard region.
        /// </summary>
        public static readonly IPropertyDefinition TermGroupId = PropertyDefinition.GetInstance("TermGroupId", SP15CommonRes.label_TermGroupId, SoType.Guid);
        public static readonly IPropertyDefinition TermGroupName = PropertyDefinition.GetInstance("TermGroupName", SP15CommonRes.label_TermGroupName);
        public static readonly IPropertyDefinition TermStoreName = PropertyDefinition.GetInstance("TermStoreName", SP15CommonRes.label_TermStoreName);
        public static readonly IPropertyDefinition Label = PropertyDefinition.GetInstance("Label", SP15CommonRes.label_Label);
        public static readonly IPropertyDefinition DefaultTerm = PropertyDefinition.GetInstance("DefaultTerm", SP15CommonRes.label_DefaultTerm, SoType.YesNo);
        public static readonly IPropertyDefinition HasChildTerms = PropertyDefinition.GetInstance("HasChildTerms", SP15CommonRes.label_HasChildTerms, SoType.YesNo);
        public static readonly IPropertyDefinition ParentTermId = PropertyDefinition.GetInstance("ParentTermId", SP15CommonRes.label_ParentTermId);
        public static readonly IPropertyDefinition ParentTermLabel = PropertyDefinition.GetInstance("ParentTermLabel", SP15CommonRes.label_ParentTermLabel);
        public static readonly IPropertyDefinition Path = PropertyDefinition.GetInstance("Path", SP15CommonRes.label_Path);
        /// <summary>
        /// SubmissionPolicy is untyped. Tagging is YesNo and is labelled with
        /// label_AvailableForTagging.
        /// </summary>
        public static readonly IPropertyDefinition SubmissionPolicy = PropertyDefinition.GetInstance("SubmissionPolicy", SP15CommonRes.label_SubmissionPolicy);
        public static readonly IPropertyDefinition Tagging = PropertyDefinition.GetInstance("Tagging", SP15CommonRes.label_AvailableForTagging, SoType.YesNo);
        public static readonly IPropertyDefinition Contact = PropertyDefinition.GetInstance("Contact", SP15CommonRes.label_Contact);
        /// <summary>
        /// UserId is Number under "UserId". UserSmartObjectId is also Number with the same label
        /// but uses the name "Id".
        /// </summary>
        public static readonly IPropertyDefinition UserId = PropertyDefinition.GetInstance("UserId", SP15CommonRes.label_UserId, SoType.Number);
        public static readonly IPropertyDefinition UserSmartObjectId = PropertyDefinition.GetInstance("Id", SP15CommonRes.label_UserId, SoType.Number);
        /// <summary>
        /// UserIds passes no type.
        /// </summary>
        public static readonly IPropertyDefinition UserIds = PropertyDefinition.GetInstance("UserIds", SP15CommonRes.label_UserIds);
        /// <summary>
        /// UserEmail and UserTitle have "Plain" counterparts named "Email" and "Title". Those keep
        /// the same label resources but drop the "User" prefix from the system name.
        /// </summary>
        public static readonly IPropertyDefinition UserEmail = PropertyDefinition.GetInstance("UserEmail", SP15CommonRes.label_UserEmail);
        public static readonly IPropertyDefinition UserTitle = PropertyDefinition.GetInstance("UserTitle", SP15CommonRes.label_UserTitle);
        public static readonly IPropertyDefinition UserEmailPlain = PropertyDefinition.GetInstance("Email", SP15CommonRes.label_UserEmail);
        public static readonly IPropertyDefinition UserTitlePlain = PropertyDefinition.GetInstance("Title", SP15CommonRes.label_UserTitle);
        /// <summary>
        /// UserName, UserLogInName and LoginName all use label_UserLogInName. They differ only in
        /// system name, and "LogIn" and "Login" differ in case.
        /// </summary>
        public static readonly IPropertyDefinition UserName = PropertyDefinition.GetInstance("UserName", SP15CommonRes.label_UserLogInName);
        public static readonly IPropertyDefinition UserLogInName = PropertyDefinition.GetInstance("UserLogInName", SP15CommonRes.label_UserLogInName);
        public static readonly IPropertyDefinition LoginName = PropertyDefinition.GetInstance("LoginName", SP15CommonRes.label_UserLogInName);
        /// <summary>
        /// IsSiteAdmin and SiteAdmin both pass "IsSiteAdmin" and label_IsAdmin. Only IsSiteAdmin is
        /// typed YesNo; SiteAdmin takes the default type.
        /// </summary>
        public static readonly IPropertyDefinition IsSiteAdmin = PropertyDefinition.GetInstance("IsSiteAdmin", SP15CommonRes.label_IsAdmin, SoType.YesNo);
        public static readonly IPropertyDefinition SiteAdmin = PropertyDefinition.GetInstance("IsSiteAdmin", SP15CommonRes.label_IsAdmin);
        /// <summary>
        /// Owner and OwnerLoginName are untyped. OwnerLoginName's system name is "OwnerLogin",
        /// without "Name".
        /// </summary>
        public static readonly IPropertyDefinition Owner = PropertyDefinition.GetInstance("Owner", SP15CommonRes.label_Owner);
        public static readonly IPropertyDefinition OwnerLoginName = PropertyDefinition.GetInstance("OwnerLogin", SP15CommonRes.label_OwnerLogin);
        public static readonly IPropertyDefinition OwnerName = PropertyDefinition.GetInstance("OwnerName", SP15CommonRes.label_OwnerName);
        public static readonly IPropertyDefinition OwnerTitle = PropertyDefinition.GetInstance("OwnerTitle", SP15CommonRes.label_OwnerTitle);
        /// <summary>
        /// OwnerEmail is built with label_OwnerName, the resource OwnerName also uses, so the two
        /// fields display the same label while their system names differ.
        /// </summary>
        public static readonly IPropertyDefinition OwnerEmail = PropertyDefinition.GetInstance("OwnerEmail", SP15CommonRes.label_OwnerName);
        #endregion
    }
}

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// SharePoint field internal names.
    /// </summary>
    public static class FieldInternalName
    {
        /// <summary>
        /// ID field name
        /// </summary>
        public const string Id = "ID";


        /// <summary>
        /// Title field name
        /// </summary>
        public const string Title = "Title";

        /// <summary>
        /// Link Filename field name
        /// </summary>
        public const string LinkFileName = "LinkFilename";

        /// <summary>
        /// Link Title field name
        /// </summary>
        public const string LinkTitle = "LinkTitle";

        /// <summary>
        /// BdcIdentity field name
        /// </summary>
        public const string BdcIdentity = nameof(BdcIdentity);

        /// <summary>
        /// Edit field name
        /// </summary>
        public const string Edit = nameof(Edit);

        /// <summary>
        /// Folder field name
        /// </summary>
        public const string Folder = nameof(Folder);

        /// <summary>
        /// DocIcon field name
        /// </summary>
        public const string DocIcon = nameof(DocIcon);

        /// <summary>
        /// FileLeafRef field name
        /// </summary>
        public const string FileLeafRef = nameof(FileLeafRef);

        /// <summary>
        /// ContentType field name
        /// </summary>
        public const string ContentType = nameof(ContentType);

        /// <summary>
        /// ContentTypeId field name
        /// </summary>
        public const string ContentTypeId = nameof(ContentTypeId);

        /// <summary>
        /// LinkToItem field name
        /// </summary>
        public const string LinkToItem = nameof(LinkToItem);

        /// <summary>
        /// ParentVersionString field name
        /// </summary>
        public const string ParentVersionString = nameof(ParentVersionString);

        /// <summary>
        /// FileSizeDisplay field name
        /// </summary>
        public const string FileSizeDisplay = nameof(FileSizeDisplay);

        /// <summary>
        /// LinkFilenameNoMenu field name
        /// </summary>
        public const string LinkFilenameNoMenu = nameof(LinkFilenameNoMenu);

        /// <summary>
        /// SelectFilename field name
        /// </summary>
        public const string SelectFilename = nameof(SelectFilename);

        /// <summary>
        /// NameOrTitle field name
        /// </summary>
        public const string NameOrTitle = nameof(NameOrTitle);

        /// <summary>
        /// PreviewOnForm field name
        /// </summary>
        public const string PreviewOnForm = nameof(PreviewOnForm);

        /// <summary>
        /// DlcDocId field name
        /// </summary>
        public const string DlcDocId = "_dlc_DocId";

        /// <summary>
        /// URLNoMenu field name
        /// </summary>
        public const string URLNoMenu = nameof(URLNoMenu);

        /// <summary>
        /// WorkspaceLink field name
        /// </summary>
        public const string WorkspaceLink = nameof(WorkspaceLink);

        /// <summary>
        /// LinkTitleNoMenu field name
        /// </summary>
        public const string LinkTitleNoMenu = nameof(LinkTitleNoMenu);

        /// <summary>
        /// ParentLeafName field name
        /// </summary>
        public const string ParentLeafName = nameof(ParentLeafName);

        /// <summary>
        /// Attachments field name
        /// </summary>
        public const string Attachments = nameof(Attachments);

        /// <summary>
        /// Recurrence data field name
        /// </summary>
        public const string RecurrenceData = nameof(RecurrenceData);

        /// <summary>
        /// Moderation comments field name
        /// </summary>
        public const string ModerationComments = "_ModerationComments";

        /// <summary>
        /// Moderation status field name
        /// </summary>
        public const string ModerationStatus = "_ModerationStatus";

        /// <summary>
        /// Check In Commnet field name
        /// </summary>
        public const string CheckInComment = "_CheckinComment";

        /// <summary>
        /// ImageSize field name
        /// </summary>
        public const string ImageSize = nameof(ImageSize);

        /// <summary>
        /// FileType field name
        /// </summary>
        public const string FileType = nameof(FileType);

        /// <summary>
        /// ThumbnailOnForm field name
        /// </summary>
        public const string ThumbnailOnForm = nameof(ThumbnailOnForm);

        /// <summary>
        /// UIVersionString field name
        /// </summary>
        public const string UIVersionString = "_UIVersionString";

        /// <summary>
        /// Modified field name
        /// </summary>
        public const string Modified = nameof(Modified);

        /// <summary>
        /// Editor field name
        /// </summary>
        public const string Editor = nameof(Editor);

        /// <summary>
        /// Editor value field name
        /// </summary>
        public const string EditorValue = "Editor_Value";

        /// <summary>
        /// Participants Picker field name
        /// </summary>
        public const string ParticipantsPicker = nameof(ParticipantsPicker);

        /// <summary>
        /// Participants Picker value field name
        /// </summary>
        public const string ParticipantsPickerValue = "ParticipantsPicker_Value";

        /// <summary>
        /// Facilities field name
        /// </summary>
        public const string Facilities = nameof(Facilities);

        /// <summary>
        /// FreeBusy field name
        /// </summary>
        public const string FreeBusy = nameof(FreeBusy);

        /// <summary>
        /// Overbook field name
        /// </summary>
        public const string Overbook = nameof(Overbook);

        /// <summary>
        /// Last Name Phonetic field name
        /// </summary>
        public const string LastNamePhonetic = "LastNamePhonetic";

        /// <summary>
        /// FirstName Phonetic field name
        /// </summary>
        public const string FirstNamePhonetic = "FirstNamePhonetic";

        /// <summary>
        /// Company Phonetic field name
        /// </summary>
        public const string CompanyPhonetic = "CompanyPhonetic";

        /// <summary>
        /// ListType field name
        /// </summary>
        public const string ListType = nameof(ListType);
    }
}

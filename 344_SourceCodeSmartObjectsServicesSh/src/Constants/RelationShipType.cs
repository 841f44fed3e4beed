#region Using Directives


#endregion Using Directives

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// Relationship Names
    /// </summary>
    public static class RelationShipType
    {
        /// <summary>
        /// List relationship
        /// </summary>
        public const string List = "LIST";

        /// <summary>
        /// Attachment
        /// </summary>
        public const string Attachment = "ATTACHMENT";

        /// <summary>
        /// Lookup
        /// </summary>
        public const string Lookup = "LOOKUP";

        /// <summary>
        /// Chioce
        /// </summary>
        public const string Choice = "CHOICE";

        /// <summary>
        /// Taxonomy
        /// </summary>
        public const string Taxonomy = "TAXONOMY";

        /// <summary>
        /// Document set content type association
        /// </summary>
        public const string DocumentSet = "DOCUMENTSET";

        /// <summary>
        /// Content type association
        /// </summary>
        public const string ContentType = "CONTENTTYPE";

        /// <summary>
        /// UserGroup relationship
        /// </summary>
        public const string UserGroup = "USERGROUP";
    }
}

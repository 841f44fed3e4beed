/*
 * Describes a folder tree and the filter attached to a folder. Each DsFolder can hold child
 * folders in Folders, forming a recursive structure. Its display name is HTML-decoded when read,
 * and the filter carries its search criteria as strings.
 */
using System.Collections.Generic;
using System.Web;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public class DsFolder
    {
        /// <summary>
        /// Holds the name exactly as assigned; decoding happens only on read.
        /// </summary>
        private string _name;

        public string OwnerUserName
        {
            get;
            set;
        }
        public string OwnerEmail
        {
            get;
            set;
        }
        public string OwnerUserId
        {
            get;
            set;
        }
        public string Type
        {
            get;
            set;
        }
        public string Name
        {
            // HtmlDecode runs on every read, so a stored "A &amp; B" comes back as "A & B" and the
            // encoded form is not exposed.
            get => HttpUtility.HtmlDecode(_name);
            set => _name = value;
        }
        public string Uri
        {
            get;
            set;
        }
        public string ParentFolderId
        {
            get;
            set;
        }
        public string ParentFolderUri
        {
            get;
            set;
        }
        public string FolderId
        {
            get;
            set;
        }
        public DsFolderFilter Filter
        {
            get;
            set;
        }
        /// <summary>
        /// Children are DsFolder instances themselves, so the tree can nest to any depth; a leaf
        /// may hold null rather than an empty list.
        /// </summary>
        public List<DsFolder> Folders
        {
            get;
            set;
        }
    }


    /// <summary>
    /// Every criterion, dates and flags included, is a string, so no format is checked here.
    /// </summary>
    public class DsFolderFilter
    {
        public string ActionRequired
        {
            get;
            set;
        }
        public string Expires
        {
            get;
            set;
        }
        public string IsTemplate
        {
            get;
            set;
        }
        public string Status
        {
            get;
            set;
        }
        public string FromDateTime
        {
            get;
            set;
        }
        public string ToDateTime
        {
            get;
            set;
        }
        public string SearchTarget
        {
            get;
            set;
        }
        public string SearchText
        {
            get;
            set;
        }
        public string FolderIds
        {
            get;
            set;
        }
        public string OrderBy
        {
            get;
            set;
        }
        public string Order
        {
            get;
            set;
        }
    }
}

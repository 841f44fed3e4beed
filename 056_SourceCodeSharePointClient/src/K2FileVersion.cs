using System;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// Describes a single version of a file.
    /// </summary>
    public class K2FileVersion
    {
        /// <summary>
        /// Gets the check in comment.
        /// </summary>
        /// <value>
        /// The check in comment.
        /// </value>
        public string CheckInComment { get; internal set; }
        /// <summary>
        /// Gets the created.
        /// </summary>
        /// <value>
        /// The created.
        /// </value>
        public DateTime Created { get; internal set; }
        /// <summary>
        /// Gets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        public Microsoft.SharePoint.Client.User CreatedBy { get; internal set; }
        /// <summary>
        /// Gets the unique id.
        /// </summary>
        /// <value>
        /// The unique id.
        /// </value>
        public int ID { get; internal set; }
        /// <summary>
        /// Gets a value indicating whether this instance is current version.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is current version; otherwise, <c>false</c>.
        /// </value>
        public bool IsCurrentVersion { get; internal set; }
        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string Url { get; internal set; }
        /// <summary>
        /// Gets the version label.
        /// </summary>
        /// <value>
        /// The version label.
        /// </value>
        public string VersionLabel { get; internal set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="K2FileVersion"/> class.
        /// </summary>
        /// <param name="id">The item id.</param>
        /// <param name="checkInComment">The check in comment.</param>
        /// <param name="url">The URL.</param>
        /// <param name="created">The created.</param>
        /// <param name="createdBy">The created by.</param>
        /// <param name="isCurrentVersion">if set to <c>true</c> [is current version].</param>
        /// <param name="versionLabel">The version label.</param>
        internal K2FileVersion(int id, string checkInComment, string url, DateTime created, Microsoft.SharePoint.Client.User createdBy, bool isCurrentVersion, string versionLabel)
        {
            // Properties have internal setters, so only this assembly can create or change
            // versions.
            ID = id;
            CheckInComment = checkInComment;


            Url = url;
            Created = created;
            CreatedBy = createdBy;
            IsCurrentVersion = isCurrentVersion;
            VersionLabel = versionLabel;
        
        }
    }
}

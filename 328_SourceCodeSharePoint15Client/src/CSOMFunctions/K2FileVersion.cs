using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint15.Client.CSOMFunctions {
    /// <summary>File version object from SharePoint.</summary>
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public class K2FileVersion {
        #region Constructors

        /// <summary>Construct file version object.</summary>
        /// <param name="id">The ID of the file version.</param>
        /// <param name="checkInComment">The check-in comment of the file version.</param>
        /// <param name="url">The URL of the file version.</param>
        /// <param name="created">The creation time of the file version.</param>
        /// <param name="createdBy">The user that created the file version.</param>
        /// <param name="isCurrentVersion">Specifies whether the file version represent the current version of the file.</param>
        /// <param name="versionLabel">The display name of the file version.</param>
        internal K2FileVersion(int id, string checkInComment, string url, DateTime created, User createdBy, bool isCurrentVersion, string versionLabel) {
            // Only the internal constructor and internal setters assign these values, so code
            // outside this assembly can read a version but never build or change one.
            this.Id = id;
            this.CheckInComment = checkInComment;
            this.Url = url;
            this.Created = created;
            // The User is stored as given, with no check or copy; a null createdBy stays null, and
            // its fields are readable only if the client context loaded them.
            this.CreatedBy = createdBy;
            // This flag is taken as passed and never compared with Id or VersionLabel, so the
            // caller decides which version counts as current.
            this.IsCurrentVersion = isCurrentVersion;
            this.VersionLabel = versionLabel;
        }
        #endregion

        #region .  Properties  .

        /// <summary>The check-in comment of the file version.</summary>
        public string CheckInComment { get; internal set; }

        /// <summary>The creation time of the file version.</summary>
        public DateTime Created { get; internal set; }

        /// <summary>The user that created the file version.</summary>
        public User CreatedBy { get; internal set; }

        /// <summary>The ID of the file version.</summary>
        public int Id { get; internal set; }

        /// <summary>Specifies whether the file version represent the current version of the file.</summary>
        public bool IsCurrentVersion { get; internal set; }

        /// <summary>The URL of the file version.</summary>
        public string Url { get; internal set; }

        /// <summary>The display name of the file version.</summary>
        public string VersionLabel { get; internal set; }
        #endregion
    }
}

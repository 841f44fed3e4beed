namespace SourceCode.Management.Controls
{
    using System;

    using SourceCode.ComponentModel;

    /// <summary>
    /// SharePoint list artifact information object.
    /// </summary>
    public class SharePointListInfo:SharePointInfo
    {
        public bool IsDocumentLibrary { get; set; }

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the SharePointListInfo class.
        /// </summary>
        /// <param name="server">The Object Reference for the SharePoint Server of the List.</param>
        /// <param name="site">The Object Reference for the Site in which the List is nested.</param>
        /// <param name="list">The Object reference for the List.</param>
        public SharePointListInfo(TypeRef server, TypeRef site, TypeRef list)
            : base(list)
        {
            // Builds the site and server info from the raw references, so two lists compare equal
            // only when their site references also match.
            this.Site = new SharePointSiteInfo(site, new SharePointServerInfo(server));
        }
        public SharePointListInfo(TypeRef list, SharePointSiteInfo site)
            : base(list)
        {
            this.Site = site;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the object reference for the site in which the List is nested.
        /// </summary>
        public SharePointSiteInfo Site { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// Determines if two SharePointListInfo objects are equal.
        /// </summary>
        /// <param name="obj">Other object being compared.</param>
        /// <returns>True if the objects match; false otherwise.</returns>
        public override bool Equals(object obj)
        {
            var sp = obj as SharePointListInfo;
            // A list is equal to another only when the base name and namespace match and both have
            // equal sites. Comparing against a non-list object returns false.
            return sp != null && base.Equals(obj) && sp.Site.Equals(this.Site);
        }


        /// <summary>
        /// Obtains the hash code.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // Combines the base hash with the site's hash to match the extra site check in Equals.
            return AdvancedMath.CombineHashCodes(new int[] { base.GetHashCode(), this.Site.GetHashCode() });
        }
        #endregion
    }
}

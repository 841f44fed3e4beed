using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// SharePoint site artifact information object.
    /// </summary>
    public class SharePointSiteInfo : SharePointInfo
    {
        public SharePointSiteInfo(TypeRef site, SharePointServerInfo server)
            : base(site)
        {
            this.Server = server;
        }

        /// <summary>
        /// Gets the server on which the site is.
        /// </summary>
        public SharePointServerInfo Server { get; private set; }

        public override bool Equals(object obj)
        {
            var sp = obj as SharePointSiteInfo;
            return sp != null && base.Equals(obj) && Equals(sp.Server, this.Server);
        }

        public override int GetHashCode()
        {
            return AdvancedMath.CombineHashCodes(new int[] { base.GetHashCode(), this.Server?.GetHashCode() ?? 0 });
        }
    }
}

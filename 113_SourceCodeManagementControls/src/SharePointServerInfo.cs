using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// SharePoint server artifact information object.
    /// </summary>
    public class SharePointServerInfo : SharePointInfo
    {
        public SharePointServerInfo(TypeRef server)
            : base(server)
        {
        }

        /// <summary>
        /// Gets or sets the address of the server's root web.
        /// </summary>
        public string RootWebURL { get; set; }
    }
}

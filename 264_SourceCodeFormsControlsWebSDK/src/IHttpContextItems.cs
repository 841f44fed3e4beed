using System.Collections;

namespace SourceCode.Forms.Controls.Web.SDK
{
    /// <summary>
    /// Common http context items that helper methods use
    /// </summary>
    public interface IHttpContextItems
    {
        /// <summary>
        /// Http context items
        /// </summary>
        IDictionary Items { get; }
    }
}

using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// An <see cref="IHttpContextItems"/> implementation
    /// </summary>
    public interface IHttpContextItems
    {
        /// <summary>
        /// The items to store in the context.
        /// </summary>
        System.Collections.IDictionary Items { get; }
    }
}

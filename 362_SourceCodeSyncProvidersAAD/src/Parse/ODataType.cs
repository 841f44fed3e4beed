using System.ComponentModel;

namespace SourceCode.Sync.Providers.AAD.Parse
{
    /// <summary>
    /// Represents the possible values for the <c>@odata.type</c> property.
    /// </summary>
    internal enum ODataType
    {
        /// <summary>
        /// Unknown type.
        /// </summary>
        None,

        /// <summary>
        /// Entity is a User.
        /// </summary>
        [Description("Microsoft.DirectoryServices.User")]
        User,

        /// <summary>
        /// Entity is a Group.
        /// </summary>
        [Description("Microsoft.DirectoryServices.Group")]
        Group,

        /// <summary>
        /// Entity is a DirectoryLinkChange.
        /// </summary>
        [Description("Microsoft.DirectoryServices.DirectoryLinkChange")]
        Link,
    }
}

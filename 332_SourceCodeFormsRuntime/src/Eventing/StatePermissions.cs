using System;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <summary>
	/// Define a state its access level.
	/// </summary>
	/// <remarks />
	[Flags]
	[Obsolete]
    public enum StatePermissions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// Create
        /// </summary>
        Create = 0x0001,  // 1
        /// <summary>
        /// View
        /// </summary>
        View = 0x0002,  // 2
        /// <summary>
        /// Design
        /// </summary>
        Design = 0x0004,  // 4
        /// <summary>
        /// Delete
        /// </summary>
        Delete = 0x0008,  // 8
        /// <summary>
        /// Manage
        /// </summary>
        Manage = 0x1000   // 4096
    }
}

using System;

namespace SourceCode.Sync.Identity.Enums
{
    /// <summary>
    /// Enum for Identity Type
    /// </summary>
    public enum IdentityType : byte 
	{
        /// <summary>
        /// Unknown Identity Type (Administrator Function)
        /// </summary>
		Unknown,
        /// <summary>
        /// User Identity Type (Administrator User)
        /// </summary>
		User = 1,// Do not change order, breaks serializer.
        /// <summary>
        /// Group Identity Type (Administrator Role)
        /// </summary>
		Group = 3, // Do not change order, breaks serializer.
        /// <summary>
        /// Fsp Identity Type (Label)
        /// </summary>
        Fsp = 6, // Do not change order, breaks serializer.
    }
}

using System;
using System.Linq;

namespace SourceCode.Forms.Runtime
{
    internal static class Global
    {
        /// <summary>
        /// The format version written with the definitions: the highest <see cref="ApiVersion"/>.
        /// </summary>
        internal static readonly int VERSION = ((ApiVersion[])Enum.GetValues(typeof(ApiVersion))).Max(v => (int)v);

        /// <summary>
        /// A user modification wins over generation; neither flag gives Unknown.
        /// </summary>
        internal static CreationMethod GetCreationMethod(bool isGenerated, bool isUserModified)
        {
            if (isUserModified)
                return CreationMethod.UserModified;

            return isGenerated ? CreationMethod.Generated : CreationMethod.Unknown;
        }
    }
}

using System;

namespace SourceCode.Sync.Identity.Enums
{
    /// <summary>
    /// Flag values are powers of two so several core properties can be combined, for example Email
    /// | PhoneNumber is 192.
    /// </summary>
    [Flags]
    public enum CoreProperty : short
    {
        None =0,
        Name = 1,
        FirstName = 2,
        LastName = 4,
        DisplayName = 8,
        Description = 16,
        Department = 32,
        Email = 64,
        PhoneNumber = 128,
        MobileNumber = 256,
        SipAddress = 512,
        ThumbnailUrl = 1024,
        /// <summary>
        /// The name the identity properties use for no core property.
        /// </summary>
        Empty = None

    }
}

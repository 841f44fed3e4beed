using System;

namespace SourceCode.Identity.Sync.Enums
{
    /// <summary>
    /// Specifies one or more core properties that can be a part of a <see cref="IdentityProperty"/>
    /// </summary>
    [Flags]
    public enum CoreProperty : short
    {
        /// <summary>
        /// None of the core property types.
        /// </summary>
        None = 0,

        /// <summary>
        /// The name property.
        /// </summary>
        Name = 1,

        /// <summary>
        /// The first name property.
        /// </summary>
        FirstName = 2,

        /// <summary>
        /// The last name property.
        /// </summary>
        LastName = 4,

        /// <summary>
        /// The display name property.
        /// </summary>
        DisplayName = 8,

        /// <summary>
        /// The description property.
        /// </summary>
        Description = 16,

        /// <summary>
        /// The department property.
        /// </summary>
        Department = 32,

        /// <summary>
        /// The email property.
        /// </summary>
        Email = 64,

        /// <summary>
        /// The phone number property.
        /// </summary>
        PhoneNumber = 128,

        /// <summary>
        /// The mobile number property.
        /// </summary>
        MobileNumber = 256,

        /// <summary>
        /// The SIP address property.
        /// </summary>
        SipAddress = 512,

        /// <summary>
        /// The thumbnail property.
        /// </summary>
        ThumbnailUrl = 1024
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Identity.Sync.Enums;
using SourceCode.Identity.Sync.Interfaces;
using SourceCode.Sync;

namespace SourceCode.Identity.Sync
{
    /// <summary>
    /// Defines an identity operation to instruct an <see cref="IIdentityProvider"/> to process.
    /// </summary>
    [DebuggerDisplay("IdentityInstruction: {Key}={IdentityType}")]
    public class IdentityInstruction : IIdentityInstruction
    {
        /// <summary>
        /// Gets or sets the primary name of the identity.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the display name of the identity.
        /// </summary>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description of the identity.
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the e-mail address of the identity in RFC 821 format (username@domain).
        /// </summary>
        public string Email
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the identifier name part of the identity.
        /// </summary>
        public string IdentifierNamePart
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the <see cref="SyncKey"/> of the manager.
        /// </summary>
        public SyncKey ManagerKey
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the <see cref="IdentityStatus"/> of the identity.
        /// </summary>
        public IdentityStatus IdentityStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the <see cref="IdentityType"/> of the identity.
        /// </summary>
        public IdentityType IdentityType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a <see cref="SyncKey"/> which represents the identity.
        /// </summary>
        public SyncKey Key
        {
            get;
        }

        /// <summary>
        /// Gets a value which determines whether this is not the default (empty) instance.
        /// </summary>
        public bool HasValue => Key.HasValue ||
                                !String.IsNullOrWhiteSpace(DisplayName) || !String.IsNullOrWhiteSpace(Description) ||
                                !String.IsNullOrWhiteSpace(Email) || ManagerKey?.HasValue == true ||
                                IdentityType != IdentityType.Unknown || IdentityStatus != IdentityStatus.None;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="key">The <see cref="SyncKey"/> of the instruction being added or updated.</param>
        /// <param name="identifierNamePart">The identifier name part of the identity.</param>
        /// <param name="name">The primary name of the identity.</param>
        /// <param name="displayName">The display name of the identity.</param>
        /// <param name="description">The description of the identity.</param>
        /// <param name="email">The e-mail address of the identity in RFC 821 format (username@domain).</param>
        /// <param name="managerKey">The <see cref="SyncKey"/> of the manager of the identity.</param>
        /// <param name="type">The <see cref="IdentityType"/> of the identity.</param>
        /// <param name="status">The <see cref="IdentityStatus"/> of the identity.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, string name, string displayName, string description, string email,
            SyncKey managerKey, IdentityType type, IdentityStatus status)
        {
            // Only the key is required. Every string, and the manager key, may be null.
            if (key == null)
                throw new ArgumentException(nameof(key));

            Key = key;
            IdentifierNamePart = identifierNamePart;
            Name = name;
            DisplayName = displayName;
            Description = description;
            Email = email;
            ManagerKey = managerKey;
            IdentityType = type;
            IdentityStatus = status;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="key">The <see cref="SyncKey"/> of the instruction being added or updated.</param>
        /// <param name="identifierNamePart">The identifier name part of the identity.</param>
        /// <param name="name">The primary name of the identity.</param>
        /// <param name="displayName">The display name of the identity.</param>
        /// <param name="description">The description of the identity.</param>
        /// <param name="email">The e-mail address of the identity in RFC 821 format (username@domain).</param>
        /// <param name="type">The <see cref="IdentityType"/> of the identity.</param>
        /// <param name="status">The <see cref="IdentityStatus"/> of the identity.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, string name, string displayName, string description, string email,
            IdentityType type, IdentityStatus status) : this(key, identifierNamePart, name, displayName, description, email, null, type, status)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="key">The <see cref="SyncKey"/> of the instruction being added or updated.</param>
        /// <param name="identifierNamePart">The identifier name part of the identity.</param>
        /// <param name="name">The primary name of the identity.</param>
        /// <param name="displayName">The display name of the identity.</param>
        /// <param name="email">The e-mail address of the identity in RFC 821 format (username@domain).</param>
        /// <param name="type">The <see cref="IdentityType"/> of the identity.</param>
        /// <param name="status">The <see cref="IdentityStatus"/> of the identity.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, string name, string displayName, string email,
            IdentityType type, IdentityStatus status) : this(key, identifierNamePart, name, displayName, string.Empty, email, null, type, status)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="key">The <see cref="SyncKey"/> of the instruction being added or updated.</param>
        /// <param name="identifierNamePart">The identifier name part of the identity.</param>
        /// <param name="coreProperties">One or more <see cref="IdentityProperty"/>s.</param>
        /// <param name="type">The <see cref="IdentityType"/> of the identity.</param>
        /// <param name="status">The <see cref="IdentityStatus"/> of the identity.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, IEnumerable<IdentityProperty> coreProperties, IdentityType type, IdentityStatus status)
        {
            // coreProperties is enumerated without a null check, so a null sequence throws a
            // NullReferenceException in the foreach below.
            if (key == null)
                throw new ArgumentException(nameof(key));

            Key = key;
            IdentifierNamePart = identifierNamePart;

            // Properties are applied in order, so when two properties map to the same field, the
            // later one wins.
            foreach (var p in coreProperties)
            {
                // One property may carry several flags. For example, Name | DisplayName, which is
                // 1 + 8 = 9, sets both Name and DisplayName from the same value.
                var flags = GetCorePropertyFlags(p.CoreProperty);
                foreach (var flag in flags)
                {
                    switch (flag)
                    {
                        // GetCorePropertyFlags always yields None, because HasFlag(0) is true for
                        // every value; this case therefore has to be a no-op.
                        case CoreProperty.None:
                            break;
                        case CoreProperty.Name:
                            // A null Value gives a null Name. Any other value is turned to text
                            // with ToString, so a non-string value such as a number is stored in
                            // its text form.
                            Name = p.Value?.ToString();
                            break;
                        case CoreProperty.FirstName:
                            // Do nothing.
                            break;
                        case CoreProperty.LastName:
                            // Do nothing.
                            break;
                        case CoreProperty.DisplayName:
                            DisplayName = p.Value?.ToString();
                            break;
                        case CoreProperty.Description:
                            Description = p.Value?.ToString();
                            break;
                        case CoreProperty.Department:
                            // Do nothing.
                            break;
                        case CoreProperty.Email:
                            Email = p.Value?.ToString();
                            break;
                        case CoreProperty.PhoneNumber:
                            // Do nothing.
                            break;
                        case CoreProperty.MobileNumber:
                            // Do nothing.
                            break;
                        case CoreProperty.SipAddress:
                            // Do nothing.
                            break;
                        case CoreProperty.ThumbnailUrl:
                            // Do nothing.
                            break;
                    }
                }
            }

            IdentityType = type;
            IdentityStatus = status;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="key">The <see cref="SyncKey"/> of the instruction being added or updated.</param>
        /// <param name="identifierNamePart">The identifier name part of the identity.</param>
        /// <param name="name">The primary name of the identity.</param>
        /// <param name="displayName">The display name of the identity.</param>
        /// <param name="description">The description of the identity.</param>
        /// <param name="email">The e-mail address of the identity in RFC 821 format (username@domain).</param>
        /// <param name="manager">The <see cref="SyncKey"/> of the manager of the identity.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, string name, string displayName, string description, string email,
            SyncKey manager) : this(key, identifierNamePart, name, displayName, description, email, manager, IdentityType.Unknown, IdentityStatus.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="key">The <see cref="SyncKey"/> of the instruction being added or updated.</param>
        /// <param name="identifierNamePart">The identifier name part of the identity.</param>
        /// <param name="type">The <see cref="IdentityType"/> of the identity.</param>
        /// <param name="status">The <see cref="IdentityStatus"/> of the identity.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, IdentityType type, IdentityStatus status)
            : this(key, identifierNamePart, new List<IdentityProperty>(), type, status)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="key">The <see cref="SyncKey"/> of the instruction being added or updated.</param>
        /// <param name="identifierNamePart">The identifier name part of the identity.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart)
            : this(key, identifierNamePart, new List<IdentityProperty>(), IdentityType.Unknown, IdentityStatus.None)
        {
        }

        /// <summary>
        /// Yields every defined member of the enum whose bits are all present in property,
        /// including the zero member. For example, 9 yields None, Name and DisplayName.
        /// </summary>
        internal static IEnumerable<Enum> GetCorePropertyFlags(Enum property)
        {
            // Enum.GetValues returns the members in ascending order of value. For CoreProperty
            // this means the order is None, Name, FirstName and so on.
            foreach (Enum value in Enum.GetValues(property.GetType()))
            {
                // HasFlag needs property and value to be of the same enum type. Because the values
                // come from property's own type, this call cannot throw for that reason.
                if (property.HasFlag(value))
                    yield return value;
            }
        }
    }
}

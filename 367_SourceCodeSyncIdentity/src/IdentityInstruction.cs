using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Identity.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.Sync.Identity
{
    /// <summary>
    /// Call used to define an identity instruction
    /// </summary>
    [DebuggerDisplay("IdentityInstruction: {Key}={IdentityType}")]
    public class IdentityInstruction : IIdentityInstruction
    {

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// DisplayName
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Email
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// IdentifierNamePart
        /// </summary>
        public string IdentifierNamePart { get; set; }

        /// <summary>
        /// ManagerKey
        /// </summary>
        public SyncKey ManagerKey { get; set; }

        /// <summary>
        /// IdentityStatus
        /// </summary>
        public IdentityStatus IdentityStatus { get; set; }

        /// <summary>
        /// IdentityType
        /// </summary>
        public IdentityType IdentityType { get; set; }

        /// <summary>
        /// Key
        /// </summary>
        public SyncKey Key { get; }

        /// <summary>
        /// HasValue
        /// </summary>
        public bool HasValue =>
            Key.HasValue
            || !string.IsNullOrWhiteSpace(DisplayName)
            || !string.IsNullOrWhiteSpace(Description)
            || !string.IsNullOrWhiteSpace(Email)
            || ManagerKey?.HasValue == true
            || IdentityType != IdentityType.Unknown
            || IdentityStatus != IdentityStatus.None;

        /// <summary>
        /// ExternalID
        /// </summary>
        public string ExternalID { get; set; }

        /// <summary>
        /// Options
        /// </summary>
        public IdentityInstructionOptions Options { get; set; }

        /// <summary>
        /// RemoveSpecificManger /// </summary>
        public bool RemoveSpecificManger { get; set; }

        /// <summary>
        /// Creates a new instance of the <see cref="IdentityInstruction"/> class.
        /// </summary>
        /// <param name="key">The synchronization object's unique key value.</param>
        /// <param name="identifierNamePart">IdentifierNamePart</param>
        /// <param name="name">The Name core property.</param>
        /// <param name="displayName">The DisplayName core property.</param>
        /// <param name="description">The Description core property.</param>
        /// <param name="email">The Email core property.</param>
        /// <param name="managerKey">The Manager.</param>
        /// <param name="type">The Identity Type.</param>
        /// <param name="status">The identity status.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, string name ,string displayName, string description, string email, SyncKey managerKey, IdentityType type, IdentityStatus status)
        {         
            // Only null is rejected; a SyncKey whose HasValue is false is still accepted. The
            // exception is an ArgumentException carrying the parameter name as its message.
            if(key == null)
            {
                throw new ArgumentException(nameof(key));
            }

            // Key is get-only, so this is the only place it can be assigned.
            Key = key;
            IdentifierNamePart = identifierNamePart;
            Name = name;
            DisplayName = displayName;
            Description = description;
            Email = email;
            // A null manager is stored as given, and HasValue then treats the manager as having no
            // value. The overloads without a manager pass null here.
            ManagerKey = managerKey;
            // Overloads that pass default end up with the zero value of each enum.
            IdentityType = type;
            IdentityStatus = status;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IdentityInstruction"/> class.
        /// </summary>
        /// <param name="key">The synchronization object's unique key value.</param>
        /// <param name="identifierNamePart">IdentifierNamePart</param>
        /// <param name="name">The Name core property.</param>
        /// <param name="displayName">The DisplayName core property.</param>
        /// <param name="description">The Description core property.</param>
        /// <param name="email">The Email core property.</param>
        /// <param name="type">The Identity Type.</param>
        /// <param name="status">The identity status.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, string name, string displayName, string description, string email, IdentityType type, IdentityStatus status)
            : this(key, identifierNamePart, name, displayName, description, email, null, type, status)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IdentityInstruction"/> class.
        /// </summary>
        /// <param name="key">The synchronization object's unique key value.</param>
        /// <param name="identifierNamePart">IdentifierNamePart</param>
        /// <param name="name">The Name core property.</param>
        /// <param name="displayName">The DisplayName core property.</param>
        /// <param name="email">The Email core property.</param>
        /// <param name="type">The Identity Type.</param>
        /// <param name="status">The identity status.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, string name, string displayName, string email, IdentityType type, IdentityStatus status)
            : this(key, identifierNamePart, name, displayName, string.Empty, email, null, type, status)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IdentityInstruction"/> class.
        /// </summary>
        /// <param name="key">The synchronization object's unique key value.</param>
        /// <param name="identifierNamePart">IdentifierNamePart</param>
        /// <param name="coreProperties">An enumerable collection of <see cref="IdentityProperty"/> object that should
        /// represent the Core properties at the very least.</param>
        /// <param name="type">The Identity Type.</param>
        /// <param name="status">The identity status.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, IEnumerable<IdentityProperty> coreProperties, IdentityType type, IdentityStatus status)
        {
            // Same key rule as the main constructor. ManagerKey is never assigned on this path and
            // stays null.
            if (key == null)
            {
                throw new ArgumentException(nameof(key));
            }

            Key = key;
            IdentifierNamePart = identifierNamePart;

            // A null collection throws here. Properties are applied in order, so a later property
            // with the same core flag overwrites an earlier one.
            foreach (IdentityProperty property in coreProperties)
            {
                // The CoreProperty value is treated as a flag set, so one property can fill
                // several core fields with the same text.
                foreach (Enum @enum in GetCorePropertyFlags(property.CoreProperty))
                {
                    // The enumerator yields Enum values, so the pattern match recovers the typed
                    // CoreProperty for the switch.
                    if (@enum is CoreProperty enumeratedValue)
                    {
                        switch (enumeratedValue)
                        {
                            case CoreProperty.Name:
                                // A null property value leaves the field null rather than empty.
                                Name = property.Value?.ToString();
                                break;
                            case CoreProperty.DisplayName:
                                DisplayName = property.Value?.ToString();
                                break;
                            case CoreProperty.Description:
                                Description = property.Value?.ToString();
                                break;
                            case CoreProperty.Email:
                                Email = property.Value?.ToString();
                                break;
                        }
                    }
                }

            }
            // Type and status are set after the loop; nothing in the loop reads them.
            IdentityType = type;
            IdentityStatus = status;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IdentityInstruction"/> class.
        /// </summary>
        /// <param name="key">The synchronization object's unique key value.</param>
        /// <param name="identifierNamePart">IdentifierNamePart</param>
        /// <param name="name">The Name core property.</param>
        /// <param name="displayName">The DisplayName core property.</param>
        /// <param name="description">The Description core property.</param>
        /// <param name="email">The Email core property.</param>
        /// <param name="manager">The Manager core property.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, string name, string displayName, string description, string email, SyncKey manager) 
            : this(key, identifierNamePart, name, displayName, description, email, manager, default, default)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IdentityInstruction"/> class.
        /// </summary>
        /// <param name="key">The synchronization object's unique key value.</param>
        /// <param name="identifierNamePart">IdentifierNamePart</param>
        /// <param name="type">The Identity Type.</param>
        /// <param name="status">The identity status.</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart, IdentityType type, IdentityStatus status)
            : this(key, identifierNamePart, new List<IdentityProperty>(), type, status)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IdentityInstruction"/> class.
        /// </summary>
        /// <param name="key">The synchronization object's unique key value.</param>
        /// <param name="identifierNamePart">IdentifierNamePart</param>
        public IdentityInstruction(SyncKey key, string identifierNamePart)
            : this(key, identifierNamePart, new List<IdentityProperty>(), default, default)
        {
        }

        /// <summary>
        /// Yields every declared value of the enum type whose bits are all set in property.
        /// Enum.HasFlag always returns true for a zero-valued member, so a member equal to zero is
        /// yielded for any input. Property types with no matching case in the caller's switch are
        /// ignored there.
        /// </summary>
        internal static IEnumerable<Enum> GetCorePropertyFlags(Enum property)
        {
            // Enum.GetValues returns the values sorted by their unsigned magnitude, so the yielded
            // order follows the numeric values.
            foreach (Enum @enum in Enum.GetValues(property.GetType()))
            {
                // HasFlag requires the argument to be the same enum type as property, which holds
                // because the values come from property.GetType().
                if (property.HasFlag(@enum))
                {
                    // Lazy iterator: nothing is evaluated until the caller enumerates it.
                    yield return @enum;
                }
            }
        }
    }
}

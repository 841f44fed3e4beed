using System;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Authorization.Interfaces;
using SourceCode.Authorization.Interfaces.Internal;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Authorization
{
    /// <summary>
    /// Represents a reference to an <see cref="IIdentity"/>.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Type} {FullyQualifiedName}")]
    public class IdentityReference : IIdentityReference
    {
        /// <summary>
        /// Stays 0 when built from the constructors that take no id; the id-taking constructors
        /// reject 0, so 0 here means no id was given.
        /// </summary>
        private int _id;

        private FQName _fqn;

        private IdentityType _type;

        private bool _enabled;

        private string _displayName;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityReference"/> class.
        /// </summary>
        /// <param name="fqn">The FQN.</param>
        public IdentityReference(FQName fqn)
             : this(fqn, IdentityType.User)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityReference"/> class.
        /// </summary>
        /// <param name="fqn">The FQN.</param>
        /// <param name="type">The type.</param>
        public IdentityReference(FQName fqn, IdentityType type)
            : this(fqn, type, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityReference"/> class.
        /// </summary>
        /// <param name="fqn">The FQN.</param>
        /// <param name="type">The type.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        public IdentityReference(FQName fqn, IdentityType type, bool enabled)
            : this(fqn, type, enabled, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityReference"/> class.
        /// </summary>
        /// <param name="fqn">The FQN.</param>
        /// <param name="type">The type.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        public IdentityReference(FQName fqn, IdentityType type, bool enabled, string displayName)
        {
            // Every constructor funnels through this one, so no instance can exist with a null
            // name.
            if (fqn == null)
            {
                throw new ArgumentNullException("fqn");
            }

            _fqn = fqn;
            _type = type;
            _enabled = enabled;
            _displayName = displayName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityReference"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="fqn">The FQN.</param>
        public IdentityReference(int id, FQName fqn)
            : this(id, fqn, IdentityType.User)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityReference"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="fqn">The FQN.</param>
        /// <param name="type">The type.</param>
        public IdentityReference(int id, FQName fqn, IdentityType type)
            : this(id, fqn, type, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityReference"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="fqn">The FQN.</param>
        /// <param name="type">The type.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        public IdentityReference(int id, FQName fqn, IdentityType type, bool enabled)
            : this(id, fqn, type, enabled, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityReference"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="fqn">The FQN.</param>
        /// <param name="type">The type.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        public IdentityReference(int id, FQName fqn, IdentityType type, bool enabled, string displayName)
            : this(fqn, type, enabled, displayName)
        {
            // Zero is kept as the "no id" marker used by the FQN-only constructors, so an explicit
            // id of 0 is refused. Negative ids are allowed.
            if (id == 0)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            _id = id;
        }

        #region IIdentityReference Members

        /// <summary>
        /// Gets the ID of this identity
        /// </summary>
        public int ID
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Gets the Fully qualified name of this identity
        /// </summary>
        public FQName FullyQualifiedName
        {
            get
            {
                return _fqn;
            }
        }

        /// <summary>
        /// Gets the Type of the IdentityType
        /// </summary>
        public IdentityType Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Gets a value indicating whether object is enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
        }

        /// <summary>
        /// Null when built without a display name; nothing falls back to the fully qualified name.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
        }

        #endregion
    }
}

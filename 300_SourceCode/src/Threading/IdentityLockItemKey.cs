/*
 * Identifies one lock target by fully qualified name, identity type and section, with the name
 * compared without regard to case. Equals and GetHashCode let keys serve in hashed lookups, and
 * GenerateHashCode hashes the same parts straight from an identity for IdentityResolveRequest. The
 * GetIdentifier overloads derive repeatable Guids by hashing a binary encoding of the parts with
 * Murmur3.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.Cryptography;

namespace SourceCode.Threading
{
    internal class IdentityLockItemKey
    {
        private string _fqn;
        private IdentityType _type;
        private IdentitySection _section;

        public IdentityLockItemKey(ICachedIdentity identity, IdentitySection section) : this(identity.FullyQualifiedName, identity.Type, section) { }
        public IdentityLockItemKey(FQName fqn, IdentityType type, IdentitySection section) : this(fqn.FQN, type, section) { }
        public IdentityLockItemKey(string fqn, IdentityType type, IdentitySection section)
        {
            _fqn = fqn;
            _type = type;
            _section = section;
        }

        public IdentitySection Section => _section;

        public override bool Equals(object obj)
        {
            if (obj is IdentityLockItemKey)
            {
                var key = obj as IdentityLockItemKey;

                // Keys for "ABC" and "abc" with the same type and section are equal.
                return StringComparer.OrdinalIgnoreCase.Compare(key._fqn, _fqn) == 0 && key._section == _section && key._type == _type;
            }

            return false;
        }

        public static int GenerateHashCode(ICachedIdentity identity, IdentitySection section)
        {
            // Lowercases with the current culture and hashes the string itself, whereas
            // GetHashCode hashes the ordinal case-insensitive string hash, so the two give
            // different numbers for the same parts and must not be mixed.
            return AdvancedMath.CalculateHashCode(new object[] { identity.FullyQualifiedName.FQN.ToLower(), identity.Type, section });
        }

        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(new object[] { StringComparer.OrdinalIgnoreCase.GetHashCode(_fqn), _type, _section });
        }

        public Guid GetIdentifier()
        {
            return GetIdentifier(_fqn, _type, _section);
        }

        /// <summary>
        /// Generates a Guid based on the Fully Qualified Name of the identity and section.
        /// </summary>
        /// <param name="fqn">The Fully Qualified Name of the identity.</param>
        /// <param name="section">The enumerator (member of IdentitySection) indicating which section of the identity is to be updated or otherwise concerned by this request.</param>
        /// <returns>A Guid.</returns>
        public static Guid GetIdentifier(string fqn, IdentityType type, IdentitySection section)
        {
            using (var hash = Murmur3.Create())
            {
                using (var ms = new MemoryStream())
                {
                    using (var bwriter = new BinaryWriter(ms))
                    {
                        // BinaryWriter writes a length prefix before the string, then one byte
                        // each for type and section; invariant lowercasing gives the same Guid for
                        // any casing.
                        bwriter.Write(fqn.ToLowerInvariant());
                        bwriter.Write((byte)type);
                        bwriter.Write((byte)section);

                        bwriter.Flush();
                        // Writing leaves the position at the end, so the stream is rewound for
                        // ComputeHash to read every byte; Guid's byte-array constructor requires
                        // exactly 16 bytes from the hash.
                        ms.Seek(0, SeekOrigin.Begin);
                        return new Guid(hash.ComputeHash(ms));
                    }
                }
            }
        }

        public static Guid GetIdentifier(int id, IdentitySection section)
        {
            using (var hash = Murmur3.Create())
            {
                using (var ms = new MemoryStream())
                {
                    using (var bwriter = new BinaryWriter(ms))
                    {
                        // Hashes a four-byte integer ID and the section byte, an input unrelated
                        // to the name-based overload, so its Guids are not comparable with those.
                        bwriter.Write(id);
                        bwriter.Write((byte)section);

                        bwriter.Flush();
                        ms.Seek(0, SeekOrigin.Begin);
                        return new Guid(hash.ComputeHash(ms));
                    }
                }
            }
        }

        public static byte[] GetIdentifierHash(string fqn)
        {
            using (var hash = Murmur3.Create())
            {
                using (var ms = new MemoryStream())
                {
                    using (var bwriter = new BinaryWriter(ms))
                    {
                        // Only the lowercased FQN is hashed, without type or section, and the raw
                        // hash bytes are returned instead of a Guid.
                        bwriter.Write(fqn.ToLowerInvariant());

                        bwriter.Flush();
                        ms.Seek(0, SeekOrigin.Begin);
                        return hash.ComputeHash(ms);
                    }
                }
            }
        }
    }
}

/*
 * Identifies one identity lock by its fully qualified name, type and section, and carries search
 * options along for the release call. Equality and GetHashCode compare the name case-insensitively
 * together with the type and section. Search options take no part in them, so keys that differ
 * only in options or in name casing resolve to the same lock. The static GetIdentifier overloads
 * and GetIdentifierHash hash a lower-cased name, or a numeric ID, with Murmur3 to produce
 * deterministic identifiers.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.Cryptography;
using System;
using System.IO;

namespace SourceCode.Hosting.Runtime.IdentityService.Threading
{
	internal class IdentityLockItemKey
	{
		string _fqn;
		IdentityType _type;
		IdentitySection _section;
		IdentitySearchOptions _searchOptions;

		public IdentityLockItemKey( ICachedIdentity identity, IdentitySection section )
			: this( identity.FullyQualifiedName, identity.Type, section, IdentitySearchOptions.None )
		{ }

		public IdentityLockItemKey( ICachedIdentity identity, IdentitySection section, IdentitySearchOptions searchOptions )
			: this( identity.FullyQualifiedName, identity.Type, section, searchOptions )
		{ }

		public IdentityLockItemKey( FQName fqn, IdentityType type, IdentitySection section, IdentitySearchOptions searchOptions )
			: this( fqn.FQN, type, section, searchOptions )
		{ }

		public IdentityLockItemKey( string fqn, IdentityType type, IdentitySection section, IdentitySearchOptions searchOptions )
		{
			this._fqn = fqn;
			this._type = type;
			this._section = section;
			_searchOptions = searchOptions;
		}

		public IdentitySection Section
		{
			get
			{
				return this._section;
			}
		}
		
		public IdentitySearchOptions SearchOptions
		{
			get
			{
				return _searchOptions;
			}
		}

		public override bool Equals( object obj )
		{
			if( obj is IdentityLockItemKey )
			{
				IdentityLockItemKey key = obj as IdentityLockItemKey;
				// SearchOptions are not compared, so two keys that differ only in options are
				// equal.
				return StringComparer.OrdinalIgnoreCase.Compare( key._fqn, this._fqn ) == 0
					&& key._section == this._section
					&& key._type == this._type;
			}
			return false;
		}

		public static int GenerateHashCode( ICachedIdentity identity, IdentitySection section )
		{
			// Combines the name lower-cased with the current culture, the type and the section,
			// while GetHashCode below hashes the name through OrdinalIgnoreCase instead, so the
			// two values are not interchangeable.
			return AdvancedMath.CalculateHashCode(
				identity.FullyQualifiedName.FQN.ToLower(),
				identity.Type,
				section );
		}

		public override int GetHashCode()
		{
			return AdvancedMath.CalculateHashCode(
				StringComparer.OrdinalIgnoreCase.GetHashCode( this._fqn ),
				this._type,
				this._section );
		}

		public Guid GetIdentifier()
		{
			return GetIdentifier( this._fqn, this._type, this._section );
		}

		public static Guid GetIdentifier( string fqn, IdentityType type, IdentitySection section )
		{
			using( var murmur = Murmur3.Create() )
			using( MemoryStream stream = new MemoryStream() )
			using( BinaryWriter writer = new BinaryWriter( stream ) )
			{
				// BinaryWriter writes the string with a length prefix and then the type and
				// section as single bytes. Invariant lower-casing makes names that differ only in
				// case give the same Guid.
				writer.Write( fqn.ToLowerInvariant() );
				writer.Write( (byte) type );
				writer.Write( (byte) section );
				writer.Flush();

				stream.Seek( 0, SeekOrigin.Begin );

				// The Guid(byte[]) constructor needs exactly 16 bytes, so this depends on Murmur3
				// returning a 128-bit hash.
				return new Guid( murmur.ComputeHash( stream ) );
			}
		}

		public static Guid GetIdentifier( int id, IdentitySection section )
		{
			using( var murmur = Murmur3.Create() )
			using( MemoryStream stream = new MemoryStream() )
			using( BinaryWriter writer = new BinaryWriter( stream ) )
			{
				// Hashes the four-byte integer ID followed by the section byte. The identity type
				// is not part of this identifier.
				writer.Write( id );
				writer.Write( (byte) section );
				writer.Flush();

				stream.Seek( 0, SeekOrigin.Begin );

				return new Guid( murmur.ComputeHash( stream ) );
			}
		}

		public static byte[] GetIdentifierHash( string fqn )
		{
			using( var murmur = Murmur3.Create() )
			using( MemoryStream stream = new MemoryStream() )
			using( BinaryWriter writer = new BinaryWriter( stream ) )
			{
				// Only the lower-cased name is hashed, so type and section are ignored, and the
				// result is returned as raw hash bytes rather than a Guid.
				writer.Write( fqn.ToLowerInvariant() );
				
				writer.Flush();

				stream.Seek( 0, SeekOrigin.Begin );

				return murmur.ComputeHash( stream );
			}
		}
	}
}

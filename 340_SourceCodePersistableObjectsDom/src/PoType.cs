/*
 * Identifies a type by a name plus an optional PoAssembly, and parses from and prints as "Type,
 * Assembly" text. Names compare case-insensitively. The implicit string conversions let a PoType
 * and its text form stand in for each other.
 */
using System;

namespace SourceCode.PersistableObjects.Dom
{
	public class PoType:IEquatable<PoType>
	{
		public string Type
		{
			get;
			private set;
		}

		public PoAssembly Assembly
		{
			get;
			private set;
		}

		private PoType(string type, PoAssembly assembly)
		{
			// An empty name throws here, while the factory methods return null only for a null
			// name, so GetType("") throws.
			if(string.IsNullOrEmpty(type))
			{
				throw new ArgumentNullException("type");
			}
			Type = type;

			Assembly = assembly;//can be null
		}


		public static PoType GetType(PoAssembly assembly, string name)
		{
			if(name == null)
			{
				return null;
			}
			return new PoType(name, assembly);
		}

		public static PoType GetType(string assembly, string name)
		{
			if(name == null)
			{
				return null;
			}
			return new PoType(name, (PoAssembly)assembly);
		}

		public static PoType GetType(string assemblyQualifiedName)
		{
			if(assemblyQualifiedName == null)
			{
				return null;
			}
			int ind = assemblyQualifiedName.IndexOf(',');
			if(ind == -1)
			{
				// A name with no comma has no assembly part and is read as type-only.
				return GetType((PoAssembly)null, assemblyQualifiedName);
			}

			// Splits at the first comma only, so "Ns.Foo, Bar, Culture=neutral" yields type
			// "Ns.Foo" and assembly "Bar, Culture=neutral"; both parts are trimmed.
			string typeName = assemblyQualifiedName.Substring(0, ind).Trim();
			string assemblyName = assemblyQualifiedName.Substring(ind + 1).Trim();

			return GetType(assemblyName, typeName);
		}

		public static bool operator ==(PoType left, PoType right)
		{
			if(ReferenceEquals(left, null) && ReferenceEquals(right, null))
			{
				return true;
			}
			if(ReferenceEquals(left, null) || ReferenceEquals(right, null))
			{
				return false;
			}



			return left.Equals(right);
		}

		public static bool operator !=(PoType left, PoType right)
		{
			// These comparisons go through the overloaded == above, whose reference checks settle
			// the null cases.
			if(left == null && right == null)
			{
				return false;
			}
			if(left == null || right == null)
			{
				return true;
			}


			return !left.Equals(right);
		}


		public static implicit operator PoType(string assemblyQualifiedName)
		{
			if(assemblyQualifiedName == null)
			{
				return null;
			}
			return GetType(assemblyQualifiedName);
		}

		public static implicit operator string(PoType poType)
		{
			if( poType == null)
			{
				return null;
			}
			return poType.ToString();
		}



		public override bool Equals(object obj)
		{
			return Equals(obj as PoType);
		}


		public bool Equals(PoType other)
		{
			if(other == null)
			{
				return false;
			}
			// The assemblies are compared with == on PoAssembly, and the names are compared
			// ignoring case, so "ns.foo" equals "Ns.Foo".
			return other.Assembly == Assembly
				&& StringComparer.OrdinalIgnoreCase.Equals(other.Type, Type);
		}



		public override int GetHashCode()
		{
			int hash = 0;
			if(Assembly != null)
			{
				hash = Assembly.GetHashCode();
			}
			// The assembly hash is shifted right three bits and OR-ed with a case-insensitive hash
			// of the name, in line with Equals, which also ignores case.
			hash >>= 3;
			hash |= StringComparer.OrdinalIgnoreCase.GetHashCode(Type);
			return hash;
		}

		public override string ToString()
		{
			if(Assembly == null)
			{
				return Type;
			}
			return Type + ", " + (string)Assembly;
		}
	}
}

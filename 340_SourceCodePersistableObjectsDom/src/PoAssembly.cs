using System;
using System.Collections.Generic;
using System.Reflection;

namespace SourceCode.PersistableObjects.Dom
{
    /// <summary>
    /// Represents an assembly.
    /// </summary>
    public class PoAssembly : IEquatable<PoAssembly>
    {
        private int _hashCode;

        /// <summary>
        /// This cache maps each case-insensitive name to a weak reference. A record that nothing
        /// else references can be collected, and the next lookup then builds a new one. Reads and
        /// writes go through the lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<string, WeakReference> _assemblies =
            new Dictionary<string, WeakReference>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the name of the assembly.
        /// </summary>
        /// <value>The name of the assembly.</value>
        public string AssemblyName { get; private set; }

        private PoAssembly(string assemblyName)
        {
            // Parsing the name into an AssemblyName makes an invalid display name throw here,
            // before anything is stored or cached. GC.KeepAlive only gives the parsed object a
            // use, so the call is not dropped.
            GC.KeepAlive(new AssemblyName(assemblyName));

            AssemblyName = assemblyName;
            _hashCode = StringComparer.OrdinalIgnoreCase.GetHashCode(assemblyName);
        }

        /// <summary>
        /// Caches the the specified <see cref="PoAssembly"/> if it doesn't already exists.
        /// </summary>
        public static PoAssembly GetPoAssembly(string assemblyName)
        {
            // A null name gives null rather than throwing, so the implicit conversions pass null
            // through.
            if (assemblyName == null)
                return null;

            // The lookup, the removal of a dead entry and the add must happen under one lock.
            // Otherwise two threads could both miss and both call Add, and the second Add would
            // throw on the duplicate key.
            lock (_assemblies)
            {
                WeakReference wr;
                PoAssembly assembly;

                if (_assemblies.TryGetValue(assemblyName, out wr))
                {
                    // Target is read into a local first so that the object stays reachable while
                    // it is checked. Testing IsAlive alone could pass and then find Target
                    // collected.
                    assembly = (PoAssembly) wr.Target;

                    if (wr.IsAlive && assembly != null)
                        return assembly;

                    // The entry is dead, so it is removed before the new one is added. Add throws
                    // on a key that is already present.
                    _assemblies.Remove(assemblyName);
                }

                // The constructor can throw on a malformed name. It runs before Add, so a bad name
                // leaves no entry in the cache.
                assembly = new PoAssembly(assemblyName);
                _assemblies.Add(assemblyName, new WeakReference(assembly));
                return assembly;
            }
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="PoAssembly"/> to <see cref="string"/>.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator string(PoAssembly assembly)
        {
            if (assembly == null)
                return null;

            return assembly.AssemblyName;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="string"/> to <see cref="PoAssembly"/>.
        /// </summary>
        /// <param name="assemblyName">The string representation of the assembly.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator PoAssembly(string assemblyName)
        {
            if (assemblyName == null)
                return null;

            return GetPoAssembly(assemblyName);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="PoAssembly"/> to <see cref="AssemblyName"/>.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator AssemblyName(PoAssembly assembly)
        {
            if (assembly == null)
                return null;

            return new AssemblyName(assembly.AssemblyName);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="AssemblyName"/> to <see cref="PoAssembly"/>.
        /// </summary>
        /// <param name="assemblyName">The string representation of the assembly.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator PoAssembly(AssemblyName assemblyName)
        {
            if (assemblyName == null)
                return null;

            // FullName is the display name, so a PoAssembly built from an AssemblyName and one
            // built from the same string share the cached instance.
            return GetPoAssembly(assemblyName.FullName);
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(PoAssembly left, PoAssembly right)
        {
            if (ReferenceEquals(left, null) && ReferenceEquals(right, null))
                return true;

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(PoAssembly left, PoAssembly right)
        {
            if (ReferenceEquals(left, null) && ReferenceEquals(right, null))
                return false;

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return true;

            return !left.Equals(right);
        }

        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="left">The assembly.</param>
        /// <param name="right">The type or method.</param>
        /// <returns>The result of the operator.</returns>
        public static PoType operator +(PoAssembly left, string right)
        {
            // Combining an assembly with a type name delegates to PoType.GetType, for example
            // assembly + "Ns.Type".
            return PoType.GetType(left, right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as PoAssembly);
        }

        /// <summary>
        /// Determines whether the specified <see cref="PoAssembly"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="PoAssembly"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(PoAssembly other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(other, this))
                return true;

            // Comparing the cached hashes first rejects most unequal names cheaply. The string
            // comparison then settles any collision.
            return other._hashCode == _hashCode && StringComparer.OrdinalIgnoreCase.Equals(other.AssemblyName, AssemblyName);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            return _hashCode;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return AssemblyName;
        }
    }
}

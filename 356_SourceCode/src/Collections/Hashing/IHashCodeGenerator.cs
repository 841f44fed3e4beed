#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace SourceCode.Collections.Hashing
{
	/// <summary>
	/// Defines methods for hash code generation.
	/// </summary>
	public interface IHashCodeGenerator
	{
		/// <summary>
		/// Gets the hash code current of specified byte array.
		/// </summary>
		/// <param name="seed">The seed.</param>
		/// <param name="data">The data.</param>
		/// <returns>A <see cref="Int32"/> containing the generated hash code.</returns>
		int GetHashCode(int seed, ICollection<byte> data);
	}
}

using System;

using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.PersistableObjects
{
	/// <summary>
	/// Internal class providing core extension methods. Thread-safe.
	/// </summary>
	internal static class InternalExtensions
	{
		/// <summary>
		/// Construcst a fully qualified name, in string notation, for the 
		/// specified <see cref="ComplexType"/>.
		/// </summary>
		/// <param name="ct">
		/// The type for which to construct the full name.
		/// </param>
		/// <returns>
		/// A string containing the fully qualified name of the specified type.
		/// </returns>
		public static string CreateNamespace(this ComplexType ct)
		{
			// Throws instead of returning null because the result becomes a property namespace.
			if (ct == null)
				throw new ArgumentNullException("ct");

			// The type's name is appended to its parsed namespace, giving each type its own
			// namespace for members such as the ForceUpdate marker.
			return new FormalNamespace(FormalNamespace.Parse(ct.Namespace), ct.Name).ToString();
		}
	}
}

using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.PersistableObjects
{
	/// <summary>
	/// Marks an export as handling a particular PO type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	[MetadataAttribute]
	public class HandlesPoTypeAttribute : Attribute
	{
		/// <summary>
		/// Gets the name of the handled PO type.
		/// </summary>
		public string PoTypeName { get; private set; }

		/// <summary>
		/// Gets the assembly of the handled PO type.
		/// </summary>
		public string PoTypeAssembly { get; private set; }

		public HandlesPoTypeAttribute(string poTypeName, string poTypeAssembly)
		{
			// Empty strings are rejected like null, since MEF metadata matching needs both the
			// type name and the assembly.
			if (string.IsNullOrEmpty(poTypeName))
				throw new ArgumentNullException("poTypeName");
			if (string.IsNullOrEmpty(poTypeAssembly))
				throw new ArgumentNullException("poTypeAssembly");

			PoTypeName = poTypeName;
			PoTypeAssembly = poTypeAssembly;
		}
	}
}

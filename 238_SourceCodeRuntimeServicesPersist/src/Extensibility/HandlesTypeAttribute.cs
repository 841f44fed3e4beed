using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// Marks an export as handling the model type of the given name and namespace.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	[MetadataAttribute]
	public class HandlesTypeAttribute : Attribute
	{
		public string Name { get; private set; }

		public string Namespace { get; private set; }

		public HandlesTypeFlags Flags { get; private set; }

		public HandlesTypeAttribute(string name, string @namespace)
		{
			Name = name;
			Namespace = @namespace;
			Flags = HandlesTypeFlags.Default;
		}
	}
}

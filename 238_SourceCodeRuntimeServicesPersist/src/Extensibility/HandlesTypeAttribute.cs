using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// Marks an export as handling the model type of the given name and namespace, and, where given,
	/// the base type it derives from. A declaration with a namespace alone handles that namespace.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	[MetadataAttribute]
	public class HandlesTypeAttribute : Attribute
	{
		public string Name { get; private set; }

		public string Namespace { get; private set; }

		public string BaseName { get; private set; }

		public string BaseNamespace { get; private set; }

		public HandlesTypeFlags Flags { get; private set; }

		public string DisplayName { get; private set; }

		public HandlesTypeAttribute(string @namespace)
			: this(null, @namespace)
		{
		}

		public HandlesTypeAttribute(string name, string @namespace)
			: this(name, @namespace, HandlesTypeFlags.Default)
		{
		}

		public HandlesTypeAttribute(string name, string @namespace, HandlesTypeFlags flags)
			: this(name, @namespace, null, null, flags)
		{
		}

		public HandlesTypeAttribute(string name, string @namespace, string displayName, HandlesTypeFlags flags)
			: this(name, @namespace, flags)
		{
			DisplayName = displayName;
		}

		public HandlesTypeAttribute(string name, string @namespace, string baseName, string baseNamespace)
			: this(name, @namespace, baseName, baseNamespace, HandlesTypeFlags.Default)
		{
		}

		public HandlesTypeAttribute(string name, string @namespace, string baseName, string baseNamespace, HandlesTypeFlags flags)
		{
			Name = name;
			Namespace = @namespace;
			BaseName = baseName;
			BaseNamespace = baseNamespace;
			Flags = flags;
		}
	}
}

using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// Imports the annotations exported for the given runtime service type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	public sealed class MemberAnnotationImportManyAttribute : ImportManyAttribute
	{
		public MemberAnnotationImportManyAttribute(Type runtimeServiceType)
			: base(runtimeServiceType.FullName, typeof(IMemberAnnotation))
		{
		}
	}
}

using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// Exports an annotation for the runtime service of the given type name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed class MemberAnnotationExportAttribute : ExportAttribute
	{
		public MemberAnnotationExportAttribute(string runtimeServiceTypeName)
			: base(runtimeServiceTypeName, typeof(IMemberAnnotation))
		{
		}
	}
}

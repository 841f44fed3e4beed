using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// Exports a runtime service under the contract deployment sessions import them by.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class RuntimeServiceExportAttribute : ExportAttribute
	{
		public RuntimeServiceExportAttribute()
			: base(typeof(ITypeService))
		{
		}
	}
}

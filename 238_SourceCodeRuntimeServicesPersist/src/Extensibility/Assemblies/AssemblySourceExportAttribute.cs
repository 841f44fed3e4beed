using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Assemblies
{
	/// <summary>
	/// Exports an assembly source under its base contract.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class AssemblySourceExportAttribute : ExportAttribute
	{
		public AssemblySourceExportAttribute()
			: base(typeof(AssemblySourceBase))
		{
		}
	}
}

using System;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// Exports a deployment collator under the contract deployment sessions import them by.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class DeploymentCollatorExportAttribute : ExportAttribute
	{
		public DeploymentCollatorExportAttribute()
			: base(typeof(IDeploymentCollator))
		{
		}
	}
}

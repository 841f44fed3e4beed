/*
 * Concrete activity succeeding rule that runs on a WindowsWorkflowExtender. At build time it adds
 * its own code files from "Outcome.SucceedingRule\DefaultSucceedingRule" before the base helper
 * files. Load, save, deployment preparation and disposal defer to the base.
 */
using System;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design.Common;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.Configuration.Support;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Design.Outcome
{
	public class DefaultOutcomeSucceedingRule : SourceCode.Workflow.Design.Outcome.Base.OutcomeSucceedingRule
	{
		#region Constructors
		public DefaultOutcomeSucceedingRule()
		{
			// The extender is set at construction because the base build writes SetCount and
			// outcome settings through Extender without a null check.
			Extender = new SourceCode.Workflow.Design.WindowsWorkflowExtender();
		}
		#endregion

		#region Overridden Methods
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
		}

		protected override void PrepareCodeFiles()
		{

			// Default files are registered first; the base call then skips helper files with an
			// already registered name, so the default copy is kept.
			if (Extender != null)
			{
				CodeFileResolver cfr = new CodeFileResolver(Extender, @"Outcome.SucceedingRule\DefaultSucceedingRule");
				CodeFile[] cfc = cfr.GetCodeFilesFromDisk();
				foreach (CodeFile cf in cfc)
				{
					if (!Extender.CodeFiles.Contains(cf.FileName))
						Extender.CodeFiles.Add(cf);
				}
			}

			base.PrepareCodeFiles();
		}

		protected override void OnPrepareForDeployment(DeploymentPackage package)
		{
			base.OnPrepareForDeployment(package);
		}

		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion

	}
}

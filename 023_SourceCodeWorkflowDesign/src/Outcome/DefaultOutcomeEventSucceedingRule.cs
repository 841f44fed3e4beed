/*
 * Concrete event succeeding rule that runs on a WindowsWorkflowExtender. At build time it adds its
 * own code files from "Outcome.SucceedingRule\DefaultEventSucceedingRule" before the base helper
 * files. Load, save, deployment preparation and disposal pass straight to the base.
 */
using System;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design.Common;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.Configuration.Support;
using SourceCode.Framework.Collections;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Outcome
{
	/// <summary>
	/// This is the default outcome Event succeeding rule.
	/// </summary>
	public class DefaultOutcomeEventSucceedingRule : SourceCode.Workflow.Design.Outcome.Base.OutcomeEventSucceedingRule
	{
		#region Constructors
		public DefaultOutcomeEventSucceedingRule()
		{

			// The extender is assigned in the constructor because the base build writes
			// configuration through Extender without a null check.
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

			// These files go in first. The base then skips any helper file whose name is already
			// registered, so the default version wins on a name clash.
			if (Extender != null)
			{
				CodeFileResolver cfr = new CodeFileResolver(Extender, @"Outcome.SucceedingRule\DefaultEventSucceedingRule");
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

/*
 * Concrete outcome action that runs on a WindowsWorkflowExtender. At build time it adds its own
 * code files from "Outcome.Action\DefaultAction" before the base helper files. Load, save,
 * deployment preparation and disposal pass straight to the base.
 */
using System;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.Framework.Collections;
using SourceCode.Configuration.Support;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Exceptions;

namespace SourceCode.Workflow.Design.Outcome
{
	/// <summary>
	/// This is the default outcome action.  It handles the Finish Action property
	/// </summary>
	public class DefaultOutcomeAction : SourceCode.Workflow.Design.Outcome.Base.OutcomeAction
	{
		#region Constructors
		public DefaultOutcomeAction()
		{
			// The extender is set here because the base build steps read Extender, and
			// PrepareConfigurationForBuild uses it without a null check.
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
			// Default files are added before the base call. Because the base also skips names
			// already present, a helper file with the same name does not replace a default one.
			if (Extender != null)
			{
				CodeFileResolver cfr = new CodeFileResolver(Extender, @"Outcome.Action\DefaultAction");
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

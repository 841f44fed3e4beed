/*
 * Builds wizard start-up arguments around a deployment package. It passes the base class whether
 * the Control key is held at construction, along with -1.
 */
using System;
using System.Windows.Forms;

namespace SourceCode.Framework.Deployment
{
	public class DeploymentWizardInitializationArgs : WizardInitializeArgs
	{
		public DeploymentWizardInitializationArgs(DeploymentPackage package)
			: base(package, ((Control.ModifierKeys & Keys.Control) == Keys.Control), -1)
		{
			if (package == null) throw new ArgumentNullException("package");
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
		public DeploymentPackage DeploymentPackage
		{
			// Yields null if Parent is not a DeploymentPackage.
			get { return Parent as DeploymentPackage; }
		}
	}
}

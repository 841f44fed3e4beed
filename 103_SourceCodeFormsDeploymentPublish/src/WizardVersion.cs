using System;

namespace SourceCode.Forms.Deployment.Publish
{
	/// <summary>Version of the wizard - this is used to control SmartForms specific behaviour, in order to remain backward compatible</summary>
	/// <remarks>Warning: Adding a new value to this enum may introduce a breaking change</remarks>
	public enum WizardVersion
	{
		/// <summary>
		/// Latest is value 0, so an unset WizardVersion means Latest.
		/// </summary>
		Latest,

		/// <summary>
		/// Pre_102 is 1; inserting members above it renumbers it.
		/// </summary>
		Pre_102,
	}
}

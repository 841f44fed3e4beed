using System;

namespace SourceCode.Designer.Client
{
	/// <summary>
	/// Plain holder for a wizard step's name, Guid and Id; it has no behaviour of its own.
	/// </summary>
	internal class WizardStepInfo : IWizardStepInfo
	{
		#region IWizardStepInfo Members
		/// <summary>
		/// Name
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Guid
		/// </summary>
		public Guid Guid { get; set; }
		/// <summary>
		/// Id
		/// </summary>
		public int Id { get; set; }

		#endregion
	}
}

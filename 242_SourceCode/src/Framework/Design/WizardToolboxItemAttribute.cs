using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace SourceCode.Framework.Design
{
	/// <summary>
	/// This attribute references a <see cref="ToolboxItem"/> class that loads an existing <see cref="SourceCode.Configuration.WizardElement"/> configuration
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class WizardToolboxItemAttribute : ToolboxItemAttribute
	{
		/// <summary>
		/// Use the standard <see cref="ToolboxItemWizard"/> type.
		/// </summary>
		public WizardToolboxItemAttribute()
			: base(typeof(ToolboxItemWizard))
		{
			// Do not remove first defaultType is actually used
		}

		/// <summary>
		/// null defaultType doesnt make sense for this usage
		/// </summary>
		public WizardToolboxItemAttribute(bool defaultType)
			: base(typeof(ToolboxItemWizard))
		{
			// This constructor is needed
			// However it should not actual do anything
		}
	}
}

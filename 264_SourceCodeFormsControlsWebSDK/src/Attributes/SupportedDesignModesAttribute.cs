using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// Names the designers in which a control property is shown (the worklist control's properties).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class SupportedDesignModesAttribute : Attribute
	{
		public SupportedDesignModesAttribute(SupportedDesignModes modes)
		{
			Modes = modes;
		}

		public SupportedDesignModes Modes { get; private set; }
	}
}

using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// Names the runtime modes in which a control property applies (the worklist control's properties).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class SupportedRuntimeModesAttribute : Attribute
	{
		public SupportedRuntimeModesAttribute(SupportedRuntimeModes modes)
		{
			Modes = modes;
		}

		public SupportedRuntimeModes Modes { get; private set; }
	}
}

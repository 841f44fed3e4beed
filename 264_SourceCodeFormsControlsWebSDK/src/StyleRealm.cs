using System;
using System.Linq;

namespace SourceCode.Forms.Controls.Web.SDK
{
	/// <summary>
	/// Provides the ability to specify an overlay for alternate styling of controls within a ViewDesigner. ViewDesigner styling overlays are applied from top to bottom, and then the SmartForms Theme will be applied last, overriding any matching CSS properties.
	/// </summary>
	[Flags]
	public enum StyleRealm
	{
		/// <summary>Specifies the default overlay</summary>
		Default = 0x00,
		/// <summary>Specifies an overlay that is applied to all themes and designers.</summary>
		All = 0x01,
		/// <summary>Specifies an overlay that is applied only to the ViewDesigners running inside the ViewDesigneFR.</summary>
		Designer = 0x02,
		/// <summary>Specifies an overlay that can be applied to all theme that are built separately of SmartForms styles.</summary>
		Theme = 0x03,
	}
}

/*
 * Server control for markup that only holds Name and Value strings and adds no rendering of its
 * own.
 */
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
	[
	ToolboxData("<{0}:AdditionalAttribute runat=server/>")
	]
	public class AdditionalAttribute : Control
	{
		#region Constructor
		public AdditionalAttribute()
		{
		}
		#endregion

		#region Properties
		public string Name
		{
			get;
			set;
		}
		
		public string Value
		{
			get;
			set;
		}
		#endregion

	}
}

/*
 * Server control for markup with no members beyond its empty constructor and inherited Control
 * behavior.
 */
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
	[
	ToolboxData("<{0}:AdditionalAttributes runat=server/>")
	]
	public class AdditionalAttributes : Control
	{
		#region Constructor
		public AdditionalAttributes()
		{
		}
		#endregion
	}
}

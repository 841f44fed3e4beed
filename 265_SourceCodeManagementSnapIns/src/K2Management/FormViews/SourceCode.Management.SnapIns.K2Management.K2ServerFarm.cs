/*
 * Declares a form view that adds nothing to its FormView base.
 */
using System.Windows.Forms;
using Microsoft.ManagementConsole;

namespace SourceCode.Management.SnapIns.K2Management.FormViews
{
	public class K2ServerFarmView:FormView
	{
		public K2ServerFarmView()
		{}
	}
}

using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
	/// <summary>
	/// A user's out of office status, with the users the work goes to while the user is in; the worklist
	/// handler writes it as JSON under these names.
	/// </summary>
	public class WorklistUserStatus
	{
		public bool Status { get; set; }

		public List<OOFUser> users { get; set; }
	}
}

/*
 * Holds a user name and a type, both as settable strings.
 */
using System;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
	public class OOFUser
	{
		public String UserName { get; set; }
		public String Type { get; set; }

	}
}

#region Using Directives

using SourceCode.Forms.AppFramework;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion Using Directives

namespace SourceCode.Forms.MasterPages
{
	/// <summary>
	/// This is the primary CALRELIO master page (uses IE8 Standards mode.)
	/// Neither this page nor the include content, such as common.js can require any IE8 only API.
	/// </summary>
	public class MasterPagesLanding : BaseMasterPage
	{
		/// <summary>
		/// These placeholder fields bind by id to content regions in the master markup, so renaming
		/// one needs the same change in the markup.
		/// </summary>
		protected ContentPlaceHolder ContentHeader;
		protected ContentPlaceHolder ToolbarPlaceHolder;
		protected ContentPlaceHolder ContentBody;
		protected ContentPlaceHolder StartUpPlaceholder;
		protected ContentPlaceHolder ListingPlaceholder;

		protected void Page_Load(object sender, EventArgs e)
		{
		}
	}
}

/*
 * Abstract home-layout master page declaring its placeholders. In runtime mode it tags the header
 * logo with an extra CSS class on load.
 */
#region Using Directives

using SourceCode.Forms.AppFramework;
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

#endregion Using Directives

namespace SourceCode.Forms.MasterPages
{
	public abstract class MasterPagesHome : BaseMasterPage
	{
		#region Local Variables

		protected HtmlGenericControl HeaderLogo;
		protected ContentPlaceHolder MainHeaderContentPlaceholder;
		protected ContentPlaceHolder SystemInfoContentPlaceHolder;
		protected ContentPlaceHolder HomeContentPlaceHolder;
		protected ContentPlaceHolder LocalVariables;

		#endregion Local Variables

		protected void Page_Load(object sender, EventArgs e)
		{
			if(ConnectionClass.IsRuntime)
			{
				// The leading space keeps the new class apart from existing ones; with no class
				// set, the attribute becomes " runtime".
				HeaderLogo.Attributes["class"] += " runtime";
			}
		}
	}
}

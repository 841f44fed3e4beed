/*
 * Telerik RadAjaxManager whose client ID is its plain ID. GetCurrent1 looks up the manager stored
 * in the page's Items under typeof(RadAjaxManager).
 */
using System.Web;
using System.Web.SessionState;
using Telerik.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
	internal class RadAjaxManagerInternal : RadAjaxManager
	{
		public override string ClientID
		{
			get
			{
				return ID;
			}
		}

		public static RadAjaxManager GetCurrent1(System.Web.UI.Page page)
		{
			if (page == null)
			{
				throw new System.ArgumentNullException("page");
			}
			// Returns null if nothing is stored under that key or the stored object is not a
			// RadAjaxManager.
			return page.Items[typeof(RadAjaxManager)] as RadAjaxManager;
		}
	}
}

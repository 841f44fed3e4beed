/*
 * Master page that derives a style class from the URL path. On load, when the current style has a
 * favicon.png, it adds a matching icon link to the page header.
 */
#region Using Directives

using SourceCode.Forms.AppFramework;
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

#endregion Using Directives

namespace SourceCode.Forms.MasterPages
{
	/// <summary>
	/// Master page used for all CALRELIO pages that may not need the extra html content
	/// that MasterPagesLanding or MasterPagesIE contain.
	/// </summary>
	public class MasterPagesGeneric : BaseMasterPage
	{
		protected HtmlGenericControl PageBody;
		protected HtmlForm form1;
		protected ContentPlaceHolder PageContent;
		protected ContentPlaceHolder PageVariables;

		/// <summary>
		/// Checks designer, workspace, management and runtime in that order against the lowercased
		/// absolute URL, each wrapped in slashes; e.g. ".../Runtime/Form.aspx" gives "runtime". It
		/// returns empty when none match or Url is null.
		/// </summary>
		protected string GetApplicationStyleClassFromUrl()
		{
			string[] appClasses = new string[] { "designer", "workspace", "management", "runtime" };
			string styleClass = String.Empty;
			if(this.Request.Url != null)
			{
				string absoluteUrl = this.Request.Url.AbsoluteUri.ToLower();
				foreach(string thisClass in appClasses)
				{
					if(absoluteUrl.Contains(String.Format("/{0}/", thisClass)))
					{
						styleClass = thisClass;
						break;
					}
				}
			}
			return styleClass;
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// Only favicon.png is checked. IE browsers then get a shortcut-icon link to the .ico
			// under Images/Icons, and the rest get a PNG icon link.
			if(File.Exists(Path.Combine(this.Server.MapPath("~/Styles/" + Style + "/Images/"), "favicon.png")))
			{
				// added for IE to be able to see the icon
				if(Request.Browser.Browser.ToLower() == "ie")
				{
					HtmlLink link = new HtmlLink();
					link.Attributes.Add("rel", "shortcut icon");
					link.Attributes.Add("href", "~/Styles/" + Style + "/Images/Icons/K2Logo16.ico");
					link.Attributes.Add("type", "image/vnd.microsoft.icon");
					Page.Header.Controls.Add(link);
				}
				else
				{
					HtmlLink link = new HtmlLink();

					link.Attributes.Add("rel", "icon");
					link.Attributes.Add("type", "image/png");
					link.Attributes.Add("href", "~/Styles/" + Style + "/Images/favicon.png");

					Page.Header.Controls.Add(link);
				}
			}
		}
	}
}

/*
 * Anti-XSRF-validated page that exposes a "text" value to its markup, read from the posted form
 * for POST and from the query string otherwise, defaulting to empty.
 */
#region Using Directives

using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System;
using System.Web.UI;

#endregion Using Directives

namespace SourceCode.Forms.BatchReporter
{
	[ValidateAntiXSRFToken]
	public class PartialPage : Page
	{
		protected string Text { get; set; }

		protected void Page_Load(object sender, EventArgs e)
		{
			if(this.Context.Request.HttpMethod == "POST")
			{
				this.Text = this.Context.Request.Form["text"] ?? "";
			}
			else
			{
				this.Text = this.Context.Request.QueryString["text"] ?? "";
			}
		}
	}
}

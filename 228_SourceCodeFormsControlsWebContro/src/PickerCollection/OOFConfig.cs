/*
 * Answers an AJAX request by rendering an OOFGrid for the control id posted in the form and
 * returning its HTML uncached; the markup is buffered in a StringWriter and sent only after the
 * HtmlTextWriter block ends.
 */
using System.IO;
using System.Web;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack.PickerCollection
{
	[ClientAjaxHandler("PickerCollectionOOFPicker.sdk")]
	public class OOFConfig : IHttpHandler
	{
		public bool IsReusable
		{
			get
			{
				return true;
			}
		}

		public void ProcessRequest(HttpContext context)
		{
			StringWriter contentBuilder = new StringWriter();
			using (HtmlTextWriter writer = new HtmlTextWriter(contentBuilder))
			{
                OOFGrid oofGrid = new OOFGrid();
                // The posted id is HTML-encoded before the grid receives it.
                string ctrlID = HttpUtility.HtmlEncode(context.Request.Form["controlId"]);
                oofGrid.ctrlID = ctrlID;
                oofGrid.RenderControl(writer);
			}
			context.Response.SetNoCaching();
			context.Response.Write(contentBuilder.ToString());
		}
	}
}

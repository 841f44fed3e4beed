/*
 * Page whose empty VerifyRenderingInServerForm override lets controls render outside a server
 * form.
 */
using System.Web.UI;

namespace SourceCode.Forms.Rendering.Web
{
	public class RenderingPage : Page
	{
		public override void VerifyRenderingInServerForm(Control control) { }
	}
}

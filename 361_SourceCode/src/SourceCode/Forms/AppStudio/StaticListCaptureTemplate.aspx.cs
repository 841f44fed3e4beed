/*
 * Partial page class whose toolbar fields are declared in its designer half; the empty Page_Load
 * adds no server logic.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System;
using System.Web.UI;

namespace SourceCode.Forms.AppStudio {

	[ValidateAntiXSRFToken]
	public partial class StaticListCaptureTemplate : Page {

		protected void Page_Load(object sender, EventArgs e) {
		}
	}
}

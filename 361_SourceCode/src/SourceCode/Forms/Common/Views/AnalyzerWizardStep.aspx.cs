/*
 * Page marked with ValidateAntiXSRFToken; it is not partial, so it declares no control fields, and
 * its Page_Load does nothing.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Common.Views {
	[ValidateAntiXSRFToken]
	public class AnalyzerWizardStep : Page {

		protected void Page_Load(object sender, EventArgs e) {
		}
	}
}

/*
 * Page class tagged ValidateAntiXSRFToken whose empty Page_Load adds no server-side behaviour of
 * its own.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System;
using System.Web.UI;

namespace SourceCode.Forms.Common.Views {

	[ValidateAntiXSRFToken]
	public class AnalyzerAccordion : Page {

		protected void Page_Load(object sender, EventArgs e) {
		}
	}
}

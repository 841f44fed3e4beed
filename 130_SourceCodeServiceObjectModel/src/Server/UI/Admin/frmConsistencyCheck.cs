/*
 * Shows a consistency report as indented XML in a read-only, resizable text box. The caller builds
 * the form, calls BindXml with the report and a flag, and then shows it. With the flag set,
 * Continue returns DialogResult.OK and Cancel returns Cancel. Without it, Continue is hidden and
 * the remaining button, relabelled Close, returns Cancel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
	/// <summary>
	/// Shows the result of a consistency (delta) check. With AskToContinue the user chooses
	/// between going on (OK) and stopping (Cancel); else the form only closes.
	/// </summary>
	public class frmConsistencyCheck : Form
	{
		private readonly TextBox txtResult = new TextBox();
		private readonly Button btnOK = new Button();
		private readonly Button btnCancel = new Button();

		public frmConsistencyCheck()
		{
			Text = "Consistency Check";
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(560, 380);

			Label label = new Label();
			label.Text = "The service object differs from the backend:";
			label.SetBounds(10, 10, 540, 18);
			txtResult.Name = "txtResult";
			txtResult.Multiline = true;
			txtResult.ReadOnly = true;
			txtResult.ScrollBars = ScrollBars.Both;
			txtResult.WordWrap = false;
			txtResult.SetBounds(10, 32, 540, 306);
			// Anchoring on all four sides lets the text box grow with the form, while both buttons
			// stay pinned to the bottom-right corner.
			txtResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			btnOK.Text = "Continue";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(394, 346, 75, 23);
			btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(475, 346, 75, 23);
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			Controls.AddRange(new Control[] { label, txtResult, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		public void BindXml(string ConsistencyXml, bool AskToContinue)
		{
			txtResult.Text = Indent(ConsistencyXml);
			btnOK.Visible = AskToContinue;
			btnCancel.Text = AskToContinue ? "Cancel" : "Close";
		}

		/// <summary>
		/// Re-serialises the input through XmlDocument with indented formatting, so a one-line
		/// '&lt;a&gt;&lt;b/&gt;&lt;/a&gt;' comes back with b on its own indented line. Null or
		/// empty input gives an empty string, and text that does not parse as one XML document is
		/// returned unchanged.
		/// </summary>
		private static string Indent(string xml)
		{
			if (string.IsNullOrEmpty(xml))
				return string.Empty;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);
				StringWriter writer = new StringWriter();
				XmlTextWriter xmlWriter = new XmlTextWriter(writer);
				xmlWriter.Formatting = Formatting.Indented;
				doc.Save(xmlWriter);
				return writer.ToString();
			}
			catch (XmlException)
			{
				// The result is a fragment list rather than one document: shown as it is.
				return xml;
			}
		}
	}
}

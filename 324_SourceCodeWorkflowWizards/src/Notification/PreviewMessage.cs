/*
 * A borderless WinForms dialog that previews HTML in an embedded WebBrowser. Both content
 * constructors chain to the parameterless one, so the controls and localized texts exist before
 * any HTML is written. A K2Field is first turned into HTML by K2FieldHtmlHelper. The close panel
 * and the Close button both just close the form.
 */
using System;
using System.Windows.Forms;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.Notification
{
    public partial class PreviewMessage : Form
    {
        public PreviewMessage()
        {
            InitializeComponent();
            InitializeResources();
        }

        private void InitializeResources()
        {
            this.lblTitle.Text = SourceCode.Workflow.Wizards.Resources.labelPreviewMessage;
            this.btnClose.Text = SourceCode.Workflow.Wizards.Resources.btnClose;
        }

        public PreviewMessage(string html) : this()
        {
            PreviewHtml(html);
        }

        public PreviewMessage(K2Field htmlK2Field) : this()
        {
            PreviewHtml(K2FieldHtmlHelper.TransformToHtml(htmlK2Field));
        }

        private void PreviewHtml(string html)
        {
            // Navigating to about:blank and pumping messages with DoEvents gives the browser a
            // document object. OpenNew then starts a fresh document, and Write puts the HTML into
            // it.
            this.WebBrowser.Navigate("about:blank");
            System.Windows.Forms.Application.DoEvents();
            this.WebBrowser.Document.OpenNew(false).Write(html);
        }

        private void pnlClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}

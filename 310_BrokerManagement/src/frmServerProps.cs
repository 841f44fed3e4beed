/*
 * Edits the host and port of the connection string builder taken from the export or import form
 * that opens it. Both fields start from the builder's values. The builder is written only by the
 * OK handler, after both values pass the check, so Cancel leaves it as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Hosting.Client.BaseAPI;

namespace BrokerManagement
{
    /// <summary>
    /// The export and import forms' server properties: edits the host and port of the form's
    /// connection string; OK keeps them for the next connection.
    /// </summary>
    public class frmServerProps : Form
    {
        readonly SCConnectionStringBuilder _builder;
        readonly TextBox txtHost = new TextBox();
        readonly TextBox txtPort = new TextBox();

        public frmServerProps(frmExportSmartObjects owner)
            : this(owner.SmartObjectServerConnectionStringBuilder)
        {
        }

        public frmServerProps(frmImportSmartObjects owner)
            : this(owner.SmartObjectServerConnectionStringBuilder)
        {
        }

        frmServerProps(SCConnectionStringBuilder builder)
        {
            _builder = builder;
            Text = "Server Properties";
            ClientSize = new Size(300, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(new Label { Text = "Host", Location = new Point(10, 13), AutoSize = true });
            Controls.Add(new Label { Text = "Port", Location = new Point(10, 41), AutoSize = true });
            txtHost.SetBounds(60, 10, 230, 20);
            txtPort.SetBounds(60, 38, 80, 20);
            txtHost.Text = builder.Host;
            txtPort.Text = builder.Port.ToString();
            var btnOK = new Button { Text = "OK", Location = new Point(134, 68) };
            var btnCancel = new Button { Text = "Cancel", Location = new Point(215, 68), DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;
            Controls.AddRange(new Control[] { txtHost, txtPort, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            uint port;
            // The host must be non-blank after trimming and the port must parse as an unsigned
            // 32-bit number: "8080" and " 8080 " pass, while "", "-1", "80a" and "4294967296" fail
            // and keep the dialog open.
            if (txtHost.Text.Trim().Length == 0 || !uint.TryParse(txtPort.Text, out port))
            {
                MessageBox.Show(this, "Enter a host and a port number.", "Server Properties");
                return;
            }
            // The host is stored trimmed, and DialogResult is set last so the form closes only
            // once both values are in the builder.
            _builder.Host = txtHost.Text.Trim();
            _builder.Port = port;
            DialogResult = DialogResult.OK;
        }
    }
}

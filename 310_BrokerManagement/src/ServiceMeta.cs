/*
 * Collects a system name, display name, description, assembly path and class. It sends them to the
 * service management server to register a new service type or update an existing one, under the
 * GUID given to SetMode. SetMode must run before the dialog is shown: it stores the mode and GUID
 * that Save reads and, in update mode, opens its own connection to load the type's XML into the
 * fields through ReadServiceType. OK opens a second connection and runs Save, and the dialog
 * closes with OK only when Save does not throw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Xml;

namespace BrokerManagement
{
    /// <summary>
    /// The console's service type dialog: registers a service type under the GUID it is given, or,
    /// in update mode, reads the registered type and saves its changes.
    /// </summary>
    public class ServiceMeta : Form
    {
        public bool dontRefresh = false;

        /// <summary>
        /// Stays false until SetMode sets it, so a dialog shown without SetMode registers rather
        /// than updates.
        /// </summary>
        bool _update;
        Guid _serviceTypeGuid;
        readonly TextBox txtSystemName = new TextBox();
        readonly TextBox txtDisplayName = new TextBox();
        readonly TextBox txtDescription = new TextBox();
        readonly TextBox txtPath = new TextBox();
        readonly TextBox txtClass = new TextBox();

        public ServiceMeta()
        {
            ClientSize = new Size(420, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // Rows sit 28 pixels apart: text boxes at y 10, 38, 66, 94 and 122, each label 3
            // pixels lower to line up with the box text. After the loop top is 150, so the buttons
            // land at 156 inside the 200-pixel client area.
            int top = 10;
            foreach (var field in new[] { Tuple.Create("System Name", txtSystemName), Tuple.Create("Display Name", txtDisplayName),
                Tuple.Create("Description", txtDescription), Tuple.Create("Assembly Path", txtPath), Tuple.Create("Class", txtClass) })
            {
                Controls.Add(new Label { Text = field.Item1, Location = new Point(10, top + 3), AutoSize = true });
                field.Item2.SetBounds(110, top, 300, 20);
                Controls.Add(field.Item2);
                top += 28;
            }
            // OK has no DialogResult of its own, so Enter or a click runs btnOK_Click and the form
            // closes only when that handler sets DialogResult; Cancel closes at once.
            var btnOK = new Button { Text = "OK", Location = new Point(254, top + 6) };
            var btnCancel = new Button { Text = "Cancel", Location = new Point(335, top + 6), DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// In update mode the type's current registration fills the fields.
        /// </summary>
        public void SetMode(bool update, Guid serviceTypeGuid)
        {
            _update = update;
            _serviceTypeGuid = serviceTypeGuid;
            Text = update ? "Update Service Type" : "Register Service Type";
            if (update)
            {
                // If GetServiceType or the XML read throws, the finally block still closes the
                // connection and the exception reaches the caller of SetMode.
                ServiceManagementServer svrMgr = Tools.TestConsoleHelper.GetServiceManagementServer();
                try
                {
                    ReadServiceType(svrMgr.GetServiceType(serviceTypeGuid).CreateXmlDocument(false));
                }
                finally
                {
                    svrMgr.Connection.Close();
                    svrMgr.Connection.Dispose();
                }
            }
        }

        /// <summary>
        /// A missing name attribute gives an empty system name, missing display nodes leave null
        /// text, and a missing config/assembly element leaves path and class as they were.
        /// </summary>
        internal void ReadServiceType(XmlDocument serviceType)
        {
            XmlElement root = serviceType.DocumentElement;
            txtSystemName.Text = root.GetAttribute("name");
            txtDisplayName.Text = root.SelectSingleNode("metadata/display/displayname")?.InnerText;
            txtDescription.Text = root.SelectSingleNode("metadata/display/description")?.InnerText;
            XmlElement assembly = (XmlElement)root.SelectSingleNode("config/assembly");
            if (assembly != null)
            {
                txtPath.Text = assembly.GetAttribute("path");
                txtClass.Text = assembly.GetAttribute("class");
            }
        }

        /// <summary>
        /// Sends the fields as typed, empty ones included, over a connection the caller opened and
        /// must close.
        /// </summary>
        internal void Save(ServiceManagementServer svrMgr)
        {
            if (_update)
                svrMgr.UpdateServiceType(_serviceTypeGuid, txtSystemName.Text, txtDisplayName.Text, txtDescription.Text, txtPath.Text, txtClass.Text);
            else
                svrMgr.RegisterServiceType(_serviceTypeGuid, txtSystemName.Text, txtDisplayName.Text, txtDescription.Text, txtPath.Text, txtClass.Text);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            ServiceManagementServer svrMgr = null;
            try
            {
                svrMgr = Tools.TestConsoleHelper.GetServiceManagementServer();
                Save(svrMgr);
                DialogResult = DialogResult.OK;
            }
            catch (Exception err)
            {
                // DialogResult is left unset here, so the dialog stays open with the entered
                // values for another try.
                MessageBox.Show(this, err.Message, "Error");
            }
            finally
            {
                if (svrMgr != null && svrMgr.Connection != null)
                {
                    svrMgr.Connection.Close();
                    svrMgr.Connection.Dispose();
                }
            }
        }
    }
}

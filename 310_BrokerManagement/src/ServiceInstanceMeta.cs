using System;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.SmartObjects.Services.Management;

namespace BrokerManagement
{
    /// <summary>
    /// The console's service instance dialog: registers a new instance of a service type under the
    /// GUID it is given, with the configuration the type's broker describes; in refresh mode it
    /// refreshes the instance with its configuration as edited here.
    /// </summary>
    public class ServiceInstanceMeta : Form
    {
        bool _update;
        Guid _serviceTypeGuid;
        Guid _serviceInstanceGuid;
        readonly TextBox txtSystemName = new TextBox();
        readonly TextBox txtDisplayName = new TextBox();
        readonly TextBox txtDescription = new TextBox();
        readonly TextBox txtConfig = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both };

        public ServiceInstanceMeta()
        {
            ClientSize = new Size(520, 360);
            StartPosition = FormStartPosition.CenterParent;
            int top = 10;
            foreach (var field in new[] { Tuple.Create("System Name", txtSystemName), Tuple.Create("Display Name", txtDisplayName),
                Tuple.Create("Description", txtDescription), Tuple.Create("Configuration", txtConfig) })
            {
                Controls.Add(new Label { Text = field.Item1, Location = new Point(10, top + 3), AutoSize = true });
                field.Item2.SetBounds(110, top, 400, field.Item2 == txtConfig ? 230 : 20);
                Controls.Add(field.Item2);
                top += 28;
            }
            var btnOK = new Button { Text = "OK", Location = new Point(354, 326) };
            var btnCancel = new Button { Text = "Cancel", Location = new Point(435, 326), DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            CancelButton = btnCancel;
        }

        /// <summary>
        /// A new instance starts from the configuration that the service type's broker asks for.
        /// </summary>
        public void SetMode(bool update, Guid serviceTypeGuid, Guid serviceInstanceGuid)
        {
            string config = null;
            if (!update)
            {
                ServiceManagementServer svrMgr = Tools.TestConsoleHelper.GetServiceManagementServer();
                try
                {
                    config = svrMgr.GetServiceInstanceConfig(serviceTypeGuid);
                }
                finally
                {
                    svrMgr.Connection.Close();
                    svrMgr.Connection.Dispose();
                }
            }
            SetMode(update, serviceTypeGuid, serviceInstanceGuid, config);
        }

        public void SetMode(bool update, Guid serviceTypeGuid, Guid serviceInstanceGuid, string serviceConfig)
        {
            _update = update;
            _serviceTypeGuid = serviceTypeGuid;
            _serviceInstanceGuid = serviceInstanceGuid;
            txtConfig.Text = serviceConfig;
            txtSystemName.Enabled = txtDisplayName.Enabled = txtDescription.Enabled = !update;
            Text = update ? "Refresh Service Instance" : "Register Service Instance";
        }

        internal void Save(ServiceManagementServer svrMgr)
        {
            if (_update)
                svrMgr.RefreshServiceInstance(_serviceInstanceGuid, txtConfig.Text);
            else
                svrMgr.RegisterServiceInstance(_serviceTypeGuid, _serviceInstanceGuid, txtSystemName.Text, txtDisplayName.Text, txtDescription.Text, txtConfig.Text);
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

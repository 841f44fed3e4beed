/*
 * A connection string (null or empty starts a default builder) is parsed into one builder that the
 * constructor lays out as docked fields and copies into them. Result copies the fields back into
 * that same builder, so each read carries the current edits and returns the same instance.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.MelneLin.Forms.ConnectionStringEditors
{
    /// <summary>
    /// Edits the connection string of the host server: its host and port, and whether it connects with the Windows
    /// identity or with a user name and password. Result is the connection string as edited; btnSave is left to the
    /// page that holds this editor.
    /// </summary>
    public class frmSourceCode : KryptonForm
    {
        private readonly SCConnectionStringBuilder _builder;
        private readonly TextBox _txtHost = new TextBox();
        private readonly NumericUpDown _numPort = new NumericUpDown();
        private readonly CheckBox _chkIntegrated = new CheckBox();
        private readonly TextBox _txtDomain = new TextBox();
        private readonly TextBox _txtUser = new TextBox();
        private readonly TextBox _txtPassword = new TextBox();
        public KryptonButton btnSave = new KryptonButton();

        public frmSourceCode(string connectionString)
        {
            _builder = string.IsNullOrEmpty(connectionString) ? new SCConnectionStringBuilder() : new SCConnectionStringBuilder(connectionString);
            FormBorderStyle = FormBorderStyle.None;
            // Set before Value is assigned below, since the control's default Maximum of 100 would
            // reject ports such as 8080.
            _numPort.Maximum = ushort.MaxValue;
            _chkIntegrated.Text = "Integrated";
            _txtPassword.UseSystemPasswordChar = true;
            btnSave.Text = "Save";
            Control[] controls = { _txtHost, _numPort, _chkIntegrated, _txtDomain, _txtUser, _txtPassword, btnSave };
            // Adding in reverse leaves the docked controls stacked top-down in the array's order,
            // host first and btnSave last.
            for (int i = controls.Length - 1; i >= 0; i--)
            {
                controls[i].Dock = DockStyle.Top;
                Controls.Add(controls[i]);
            }
            _txtHost.Text = _builder.Host;
            // Port is unsigned and can exceed the control's range; 70000 shows as 65535.
            _numPort.Value = Math.Min(_builder.Port, (uint)ushort.MaxValue);
            _chkIntegrated.Checked = _builder.Integrated;
            _txtDomain.Text = _builder.WindowsDomain;
            _txtUser.Text = _builder.UserID;
            _txtPassword.Text = _builder.Password;
        }

        public SCConnectionStringBuilder Result
        {
            get
            {
                _builder.Host = _txtHost.Text;
                // Fits in uint, since the control keeps the value between 0 and 65535.
                _builder.Port = (uint)_numPort.Value;
                _builder.Integrated = _chkIntegrated.Checked;
                _builder.WindowsDomain = _txtDomain.Text;
                _builder.UserID = _txtUser.Text;
                _builder.Password = _txtPassword.Text;
                return _builder;
            }
        }
    }
}

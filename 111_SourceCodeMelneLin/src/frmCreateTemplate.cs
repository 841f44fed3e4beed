/*
 * A small dialog that saves the active project item as a template. OK trims the entered name and
 * calls CreateTemplate, which flushes the item and copies its file into the folder that holds the
 * templates configuration file. The dialog closes with OK only when that copy succeeds.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace SourceCode.MelneLin
{
    /// <summary>
    /// Saves the active project item as a template: its file is copied, under the name entered, into the folder of
    /// the studio's templates configuration.
    /// </summary>
    public class frmCreateTemplate : KryptonForm
    {
        private readonly K2ApplicationManager _applicationManager;
        private readonly TextBox _txtName = new TextBox();
        private readonly KryptonButton _btnOK = new KryptonButton();

        public frmCreateTemplate(K2ApplicationManager applicationManager)
        {
            _applicationManager = applicationManager;
            Text = "Create Template";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            _btnOK.Text = "OK";
            _txtName.Dock = DockStyle.Top;
            _btnOK.Dock = DockStyle.Top;
            Controls.Add(_btnOK);
            Controls.Add(_txtName);
            AcceptButton = _btnOK;
            _btnOK.Click += (sender, e) =>
            {
                // On a false result the dialog stays open, so the user can fix the name.
                if (CreateTemplate(_txtName.Text.Trim())) { DialogResult = DialogResult.OK; Close(); }
            };
        }

        public bool CreateTemplate(string templateName)
        {
            K2Environment environment = _applicationManager.K2Environment;
            // Returns false without copying for an empty name, no environment or no active item.
            if (string.IsNullOrEmpty(templateName) || environment == null || environment.ActiveItem == null) return false;
            // Flush runs before the file is read, so the copy takes whatever Flush has written.
            environment.ActiveItem.Flush();
            string source = Path.Combine(environment.ActiveProject.FolderPath, environment.ActiveItem.ItemName);
            string folder = Path.GetDirectoryName(SourceCode.Configuration.ConfigurationManager.TemplatesConfigFile);
            // The template keeps the source extension: name "Approval" with item "Order.xml" gives
            // "Approval.xml". An existing file of that name is overwritten.
            File.Copy(source, Path.Combine(folder, templateName + Path.GetExtension(source)), true);
            return true;
        }
    }
}

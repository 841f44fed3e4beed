using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace SourceCode.MelneLin
{
    /// <summary>
    /// Asks for one name (a new folder's, or a new name for a folder or project): Titel is the window's title,
    /// Function the label of the name and FunctionName the name entered. OK closes it with DialogResult.OK.
    /// </summary>
    public class frmProcessContent : KryptonForm
    {
        private readonly KryptonLabel _lblFunction = new KryptonLabel();
        private readonly TextBox _txtName = new TextBox();
        private readonly KryptonButton _btnOK = new KryptonButton();
        private readonly KryptonButton _btnCancel = new KryptonButton();

        public frmProcessContent()
            : this(string.Empty)
        {
        }

        public frmProcessContent(string name)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            _btnOK.Text = "OK";
            _btnOK.DialogResult = DialogResult.OK;
            _btnCancel.Text = "Cancel";
            _btnCancel.DialogResult = DialogResult.Cancel;
            Control[] controls = { _lblFunction, _txtName, _btnOK, _btnCancel };
            for (int i = controls.Length - 1; i >= 0; i--)
            {
                controls[i].Dock = DockStyle.Top;
                Controls.Add(controls[i]);
            }
            AcceptButton = _btnOK;
            CancelButton = _btnCancel;
            _txtName.Text = name;
        }

        public string Titel
        {
            get { return Text; }
            set { Text = value; }
        }

        public string Function
        {
            get { return _lblFunction.Text; }
            set { _lblFunction.Text = value; }
        }

        public string FunctionName
        {
            get { return _txtName.Text.Trim(); }
            set { _txtName.Text = value; }
        }
    }
}

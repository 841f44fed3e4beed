using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using SourceCode.MelneLin.Environment;

namespace SourceCode.MelneLin
{
    /// <summary>
    /// The "new item" page: one entry for each template of the file types the studio knows (the project type and each
    /// file type plug-in), with the new item's name and location. Create hands them to the chosen template, in the
    /// folder selected in the solution explorer, and then raises OnFormCompleted.
    /// </summary>
    public class frmNew : KryptonForm
    {
        private readonly K2ApplicationManager _applicationManager;
        private readonly ListBox _lstTemplates = new ListBox();
        private readonly TextBox _txtName = new TextBox();
        private readonly TextBox _txtLocation = new TextBox();
        private readonly KryptonButton _btnCreate = new KryptonButton();
        private readonly List<IFileTypeTemplateHandler> _templates = new List<IFileTypeTemplateHandler>();

        public event EventHandler OnFormCompleted;

        public frmNew(K2ApplicationManager applicationManager)
        {
            _applicationManager = applicationManager;
            Text = "New";
            _lstTemplates.Dock = DockStyle.Fill;
            _txtName.Dock = DockStyle.Bottom;
            _txtLocation.Dock = DockStyle.Bottom;
            _btnCreate.Dock = DockStyle.Bottom;
            _btnCreate.Text = "Create";
            Controls.Add(_lstTemplates);
            Controls.Add(_txtName);
            Controls.Add(_txtLocation);
            Controls.Add(_btnCreate);
            _lstTemplates.SelectedIndexChanged += (sender, e) => ShowTemplate(SelectedTemplate);
            _btnCreate.Click += (sender, e) => Create();
        }

        public IFileTypeTemplateHandler SelectedTemplate
        {
            get { return _lstTemplates.SelectedIndex < 0 ? null : _templates[_lstTemplates.SelectedIndex]; }
        }

        public string ItemName
        {
            get { return _txtName.Text; }
            set { _txtName.Text = value; }
        }

        public string ItemLocation
        {
            get { return _txtLocation.Text; }
            set { _txtLocation.Text = value; }
        }

        /// <summary>
        /// Lists the templates again, in the order of their file types, and selects the first.
        /// </summary>
        public void Reset()
        {
            _templates.Clear();
            _lstTemplates.Items.Clear();
            foreach (K2TypeButtonDefinition definition in K2TypeButtonFactory.BuildK2TypeButtonDefinition(_applicationManager))
            {
                foreach (IFileTypeTemplateHandler template in definition.Templates)
                {
                    _templates.Add(template);
                    _lstTemplates.Items.Add(template.Name);
                }
            }
            if (_lstTemplates.Items.Count > 0) _lstTemplates.SelectedIndex = 0;
        }

        public void Show(bool reset)
        {
            if (reset) Reset();
            Show();
        }

        public DialogResult ShowDialog(bool reset)
        {
            if (reset) Reset();
            return ShowDialog();
        }

        /// <summary>
        /// Creates the item from the selected template; the page completes only when the template reports success, and
        /// then, shown as a dialog, ends with OK.
        /// </summary>
        public bool Create()
        {
            IFileTypeTemplateHandler template = SelectedTemplate;
            if (template == null || string.IsNullOrEmpty(ItemName)) return false;
            K2SolutionExplorer explorer = _applicationManager.SolutionExplorer;
            if (!template.Create(ItemName, ItemLocation, explorer == null ? null : explorer.SelectedFolder)) return false;
            if (OnFormCompleted != null) OnFormCompleted(this, EventArgs.Empty);
            if (Modal) DialogResult = DialogResult.OK;
            return true;
        }

        private void ShowTemplate(IFileTypeTemplateHandler template)
        {
            if (template == null) return;
            ItemName = template.DefaultProjectItemName;
            ItemLocation = template.DefaultProjectItemLocation;
        }
    }
}

/*
 * A modal dialog that edits a query FunctionFilter (filter name, global-workspace flag, user group
 * and query name) and saves it to the component repository when confirmed. Load copies the
 * caller's FunctionFilter into the controls and puts a placeholder into empty combo boxes.
 * GetInitialText turns that placeholder back into an empty string wherever values are read.
 * Opening either drop-down searches the destination through GetQueriesByFilter. The search is
 * skipped when FilterLoaded finds the criteria unchanged since that box's last search. Confirming
 * validates the input, checks that a matching query exists, writes uppercase names back into
 * FunctionFilter and closes with OK.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SourceCode.ServiceObjectModel.Core.Platform;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Vsip.ServiceObjectModelComposer.Helper;

namespace ServiceObjectModelObjectExplorer
{
    public class frmAddQueryFilter : Form
    {
        private SteepValley.Windows.Forms.ThemedControls.XPTaskPanel xpTaskPanel1;
        private IContainer components;
        private ToolTip toolTip1;
        private ProgressBar progressBar1;
        private ComboBox cbQueryNames;
        private ComboBox cbUsergroups;
        private Panel panel1;
        private CheckBox cbWorkspace;
        private TextBox tbFiltername;
        private Label lbFiltername;
        private PictureBox pictureBox3;
        private PictureBox pictureBox2;
        private Label lbQueryName;
        private Label lbUsergroup;
        /// <summary>
        /// Placeholder shown in an empty combo box; GetInitialText maps it to empty, and the
        /// user-group TextChanged handler strips it out of the text.
        /// </summary>
        private const string InitialListValue = "<Select or enter value>";

        /// <summary>
        /// Supplies the SqlId and connection string for every search in GetQueriesByFilter.
        /// </summary>
        public DestinationDetails DestinationDetails = new DestinationDetails();
        /// <summary>
        /// Filter being edited. Load shows it, and confirming compares the controls against it to
        /// detect an edit, then overwrites and saves it. After DialogResult.OK the caller reads the
        /// saved values and Id here.
        /// </summary>
        public FunctionFilter FunctionFilter = new FunctionFilter();
        /// <summary>
        /// This and the next field hold the criteria of the last query-name and user-group
        /// searches; FilterLoaded replaces them through its ref parameter whenever the criteria
        /// change.
        /// </summary>
        private FunctionFilter queryFunctionFilter = new FunctionFilter();
        private FunctionFilter usergroupFunctionFilter = new FunctionFilter();

        public frmAddQueryFilter()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, wires the handlers below; KeyPreview is on so the form's KeyDown sees
        /// Return and Escape while a child control has focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAddQueryFilter));
            this.xpTaskPanel1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskPanel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.cbQueryNames = new System.Windows.Forms.ComboBox();
            this.cbUsergroups = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbWorkspace = new System.Windows.Forms.CheckBox();
            this.tbFiltername = new System.Windows.Forms.TextBox();
            this.lbFiltername = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.lbQueryName = new System.Windows.Forms.Label();
            this.lbUsergroup = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.xpTaskPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // xpTaskPanel1
            // 
            this.xpTaskPanel1.AutoScroll = true;
            this.xpTaskPanel1.BackColor = System.Drawing.Color.Transparent;
            this.xpTaskPanel1.Controls.Add(this.progressBar1);
            this.xpTaskPanel1.Controls.Add(this.cbQueryNames);
            this.xpTaskPanel1.Controls.Add(this.cbUsergroups);
            this.xpTaskPanel1.Controls.Add(this.panel1);
            this.xpTaskPanel1.Controls.Add(this.cbWorkspace);
            this.xpTaskPanel1.Controls.Add(this.tbFiltername);
            this.xpTaskPanel1.Controls.Add(this.lbFiltername);
            this.xpTaskPanel1.Controls.Add(this.pictureBox3);
            this.xpTaskPanel1.Controls.Add(this.pictureBox2);
            this.xpTaskPanel1.Controls.Add(this.lbQueryName);
            this.xpTaskPanel1.Controls.Add(this.lbUsergroup);
            this.xpTaskPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpTaskPanel1.Location = new System.Drawing.Point(0, 0);
            this.xpTaskPanel1.Name = "xpTaskPanel1";
            this.xpTaskPanel1.Padding = new System.Windows.Forms.Padding(8, 0, 8, 8);
            this.xpTaskPanel1.Size = new System.Drawing.Size(336, 215);
            this.xpTaskPanel1.TabIndex = 14;
            // 
            // xpTaskPanel1.ThemeFormat
            // 
            this.xpTaskPanel1.ThemeFormat.BottomColor = System.Drawing.Color.White;
            this.xpTaskPanel1.ThemeFormat.TopColor = System.Drawing.Color.White;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar1.Location = new System.Drawing.Point(8, 197);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(320, 10);
            this.progressBar1.TabIndex = 37;
            this.progressBar1.Visible = false;
            // 
            // cbQueryNames
            // 
            this.cbQueryNames.FormattingEnabled = true;
            this.cbQueryNames.Location = new System.Drawing.Point(112, 111);
            this.cbQueryNames.Name = "cbQueryNames";
            this.cbQueryNames.Size = new System.Drawing.Size(192, 21);
            this.cbQueryNames.TabIndex = 36;
            this.toolTip1.SetToolTip(this.cbQueryNames, "Select or enter the Query name. (eg. \"DEMO\")");
            this.cbQueryNames.DropDown += new System.EventHandler(this.cbQueryNames_DropDown);
            // 
            // cbUsergroups
            // 
            this.cbUsergroups.FormattingEnabled = true;
            this.cbUsergroups.Location = new System.Drawing.Point(112, 86);
            this.cbUsergroups.Name = "cbUsergroups";
            this.cbUsergroups.Size = new System.Drawing.Size(192, 21);
            this.cbUsergroups.TabIndex = 35;
            this.toolTip1.SetToolTip(this.cbUsergroups, "Select or enter the Usergroup name. (eg. \"DEMO\")");
            this.cbUsergroups.SelectedIndexChanged += new System.EventHandler(this.cbUsergroups_SelectedIndexChanged);
            this.cbUsergroups.DropDown += new System.EventHandler(this.cbUsergroups_DropDown);
            this.cbUsergroups.TextChanged += new System.EventHandler(this.cbUsergroups_TextChanged);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(13, 58);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(293, 1);
            this.panel1.TabIndex = 34;
            // 
            // cbWorkspace
            // 
            this.cbWorkspace.AutoSize = true;
            this.cbWorkspace.Location = new System.Drawing.Point(112, 68);
            this.cbWorkspace.Name = "cbWorkspace";
            this.cbWorkspace.Size = new System.Drawing.Size(114, 17);
            this.cbWorkspace.TabIndex = 33;
            this.cbWorkspace.Text = "Global Workspace";
            this.cbWorkspace.UseVisualStyleBackColor = true;
            this.cbWorkspace.CheckedChanged += new System.EventHandler(this.cbWorkspace_CheckedChanged);
            // 
            // tbFiltername
            // 
            this.tbFiltername.Location = new System.Drawing.Point(112, 30);
            this.tbFiltername.Name = "tbFiltername";
            this.tbFiltername.Size = new System.Drawing.Size(192, 20);
            this.tbFiltername.TabIndex = 27;
            // 
            // lbFiltername
            // 
            this.lbFiltername.Location = new System.Drawing.Point(16, 32);
            this.lbFiltername.Name = "lbFiltername";
            this.lbFiltername.Size = new System.Drawing.Size(64, 16);
            this.lbFiltername.TabIndex = 32;
            this.lbFiltername.Text = "Filter Name:";
            // 
            // pictureBox3
            // 
            this.pictureBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new System.Drawing.Point(192, 141);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(42, 35);
            this.pictureBox3.TabIndex = 31;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(240, 141);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(64, 35);
            this.pictureBox2.TabIndex = 30;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            // 
            // lbQueryName
            // 
            this.lbQueryName.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbQueryName.Location = new System.Drawing.Point(16, 114);
            this.lbQueryName.Name = "lbQueryName";
            this.lbQueryName.Size = new System.Drawing.Size(80, 16);
            this.lbQueryName.TabIndex = 28;
            this.lbQueryName.Text = "Query Name:";
            // 
            // lbUsergroup
            // 
            this.lbUsergroup.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbUsergroup.Location = new System.Drawing.Point(16, 89);
            this.lbUsergroup.Name = "lbUsergroup";
            this.lbUsergroup.Size = new System.Drawing.Size(72, 16);
            this.lbUsergroup.TabIndex = 29;
            this.lbUsergroup.Text = "User Group:";
            // 
            // frmAddQueryFilter
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(336, 215);
            this.Controls.Add(this.xpTaskPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.Name = "frmAddQueryFilter";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Query Filter";
            this.Load += new System.EventHandler(this.frmAddQueryFilter_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmAddQueryFilter_KeyDown);
            this.xpTaskPanel1.ResumeLayout(false);
            this.xpTaskPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Return runs the confirm handler and Escape the cancel handler, as in
        /// frmAddQueryFilter_KeyDown.
        /// </summary>
        private void xpTaskBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                pictureBox3_Click(null, null);
            }
            if (e.KeyCode == Keys.Escape)
            {
                pictureBox2_Click(null, null);
            }
        }

        /// <summary>
        /// Workspace sign stored in filters: "X" when Global Workspace is checked, a single space
        /// otherwise; Load treats "X" in any case as checked.
        /// </summary>
        private string GetWorkspaceSign()
        {
            if (cbWorkspace.Checked == false)
            {
                return " ";
            }

            return "X";
        }

        private void pictureBox3_Click(object sender, EventArgs e)
        {
            try
            {
                // The placeholder counts as empty, so an untouched combo box fails the
                // required-field check.
                string Queryname = GetInitialText(cbQueryNames.Text);
                string Usergroup = GetInitialText(cbUsergroups.Text);

                //check for edit
                if (this.FunctionFilter.Filtername != this.tbFiltername.Text
                    || this.FunctionFilter.Functionname != Queryname
                    || this.FunctionFilter.Groupname != Usergroup
                    || this.FunctionFilter.Workspace != this.GetWorkspaceSign())
                {
                    // Reached only when some value differs from the loaded filter, compared
                    // case-sensitively and untrimmed: a loaded Functionname "DEMO" against typed
                    // "demo" counts as an edit. With no difference at all the dialog closes with
                    // Cancel and nothing is saved.
                    if (Queryname != "" && Usergroup != "")
                    {
                        // QueryExists runs a further search with the current criteria; no match
                        // shows a message and keeps the dialog open.
                        if (QueryExists() == true)
                        {
                            this.FunctionFilter.Filtertype = 2;
                            // A blank or whitespace-only name falls back to the query text as
                            // typed: query "demo" with no name stores Filtername "demo" and
                            // Functionname "DEMO".
                            this.FunctionFilter.Filtername = this.tbFiltername.Text.Trim() == string.Empty ? cbQueryNames.Text : this.tbFiltername.Text;
                            this.FunctionFilter.Functionname = Queryname.ToUpper();
                            this.FunctionFilter.Groupname = Usergroup.ToUpper();
                            this.FunctionFilter.Workspace = GetWorkspaceSign();
                            this.FunctionFilter.Variant = "";
                            SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository Repository = new SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository();
                            this.FunctionFilter.Id = Repository.SaveFunctionFilter(this.FunctionFilter, Win32Api.GetCurrentUser());
                            this.DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            MessageBox.Show("There are no Queries found by the search criteria.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                    else
                    {
                        MessageBox.Show("You have to enter all required fields.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else
                {
                    this.DialogResult = DialogResult.Cancel;
                }
            }
            catch (Exception ex)
            {
                // Failures from the search or the save are shown as a message and the dialog stays
                // open.
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void pictureBox2_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Null fields show as empty text; SetInitialLists then puts the placeholder into whichever
        /// combo box is still empty.
        /// </summary>
        private void frmAddQueryFilter_Load(object sender, EventArgs e)
        {
            this.tbFiltername.Text = this.FunctionFilter.Filtername == null ? "" : this.FunctionFilter.Filtername;
            this.cbQueryNames.Text = this.FunctionFilter.Functionname == null ? "" : this.FunctionFilter.Functionname;
            this.cbUsergroups.Text = this.FunctionFilter.Groupname == null ? "" : this.FunctionFilter.Groupname;
            this.cbWorkspace.Checked = this.FunctionFilter.Workspace == null ? false : this.FunctionFilter.Workspace.ToUpper() == "X" ? true : false;
            this.SetInitialLists(false);
        }

        /// <summary>
        /// With ForceInitial both combo boxes get the placeholder whatever they hold; without it
        /// only empty ones do.
        /// </summary>
        private void SetInitialLists(bool ForceInitial)
        {
            if (ForceInitial || cbUsergroups.Text == string.Empty)
            {
                cbUsergroups.Text = InitialListValue;
            }

            if (ForceInitial || cbQueryNames.Text == string.Empty)
            {
                cbQueryNames.Text = InitialListValue;
            }
        }

        /// <summary>
        /// Only an exact match with the placeholder becomes empty; other text, even text containing
        /// it, is returned unchanged.
        /// </summary>
        private string GetInitialText(string Value)
        {
            if (Value == InitialListValue)
            {
                return string.Empty;
            }

            return Value;
        }

        /// <summary>
        /// Searches the current workspace with "*" for both names and lists each returned group
        /// name. Both names are always "*", so after one search only a change of the workspace sign
        /// leads to another.
        /// </summary>
        private void FillUsergroups()
        {
            FunctionFilter NewFilter = new FunctionFilter();
            NewFilter.Workspace = GetWorkspaceSign();
            NewFilter.Groupname = "*";
            NewFilter.Functionname = "*";

            if (FilterLoaded(NewFilter, ref this.usergroupFunctionFilter) == false)
            {
                SourceCode.ServiceObjectModel.Selections.Query.Usergroups Queries = this.GetQueriesByFilter(NewFilter);

                this.cbUsergroups.Items.Clear();
                foreach (SourceCode.ServiceObjectModel.Selections.Query.Usergroup UserGroup in (ArrayList)Queries)
                {
                    this.cbUsergroups.Items.Add(UserGroup.Name);
                }
            }
        }

        /// <summary>
        /// Searches with the current group and query texts, so typed query text narrows the
        /// results. The queries of every returned group go into one flat list, so a name found in
        /// two groups appears twice.
        /// </summary>
        private void FillQueries()
        {
            FunctionFilter NewFilter = new FunctionFilter();
            NewFilter.Workspace = GetWorkspaceSign();
            NewFilter.Groupname = GetInitialText(cbUsergroups.Text);
            NewFilter.Functionname = GetInitialText(cbQueryNames.Text);

            if (FilterLoaded(NewFilter, ref this.queryFunctionFilter) == false)
            {
                SourceCode.ServiceObjectModel.Selections.Query.Usergroups Queries = this.GetQueriesByFilter(NewFilter);

                this.cbQueryNames.Items.Clear();
                foreach (SourceCode.ServiceObjectModel.Selections.Query.Usergroup UserGroup in (ArrayList)Queries)
                {
                    foreach (SourceCode.ServiceObjectModel.Core.Metadata.QueryInformation Query in UserGroup.Queries)
                    {
                        this.cbQueryNames.Items.Add(Query.Name);
                    }
                }
            }
        }

        /// <summary>
        /// True only when the search returns a group and the first group holds at least one query;
        /// results [A with 0 queries, B with 2] give false.
        /// </summary>
        private bool QueryExists()
        {
            FunctionFilter NewFilter = new FunctionFilter();
            NewFilter.Workspace = GetWorkspaceSign();
            NewFilter.Groupname = GetInitialText(cbUsergroups.Text);
            NewFilter.Functionname = GetInitialText(cbQueryNames.Text);
            SourceCode.ServiceObjectModel.Selections.Query.Usergroups List = this.GetQueriesByFilter(NewFilter);
            return ((ArrayList)List).Count > 0 && ((SourceCode.ServiceObjectModel.Selections.Query.Usergroup)((ArrayList)List)[0]).Queries.Count > 0;
        }

        /// <summary>
        /// Builds a local remoting connection for the destination's SqlId, binds the function API
        /// to it with the destination's connection string, and searches at Queries depth. The
        /// finally hides the progress bar even when the search throws, and the exception passes on
        /// to the caller.
        /// </summary>
        private SourceCode.ServiceObjectModel.Selections.Query.Usergroups GetQueriesByFilter(FunctionFilter filter)
        {
            try
            {
                this.progressBar1.Visible = true;
                this.progressBar1.Value = 0;
                this.progressBar1.PerformStep();

                RemotingConnection Connection = new RemotingConnection();
                Connection.isLocalRunning = true;
                Connection.tmpDestinationId = DestinationDetails.SqlId;
                this.progressBar1.PerformStep();

                SourceCode.ServiceObjectModel.Server.Runtime.Generics.ServiceObjectModelFunctionApi Api = new SourceCode.ServiceObjectModel.Server.Runtime.Generics.ServiceObjectModelFunctionApi();
                Api.SetConnection(Connection, this.DestinationDetails.GetConnectionString());
                this.progressBar1.PerformStep();

                SourceCode.ServiceObjectModel.Selections.Query.Usergroups Queries = Api.SearchForQueries(filter, SourceCode.ServiceObjectModel.Selections.Query.QuerySearchDeep.Queries);
                this.progressBar1.PerformStep();

                this.progressBar1.PerformStep();
                return Queries;
            }
            finally
            {
                this.progressBar1.Visible = false;
            }
        }

        private void cbUsergroups_DropDown(object sender, EventArgs e)
        {
            this.FillUsergroups();
        }

        private void cbQueryNames_DropDown(object sender, EventArgs e)
        {
            this.FillQueries();
        }

        /// <summary>
        /// Returns true when workspace, group and query name all equal the cached filter, with
        /// case-sensitive string equality. Otherwise newFilter becomes the cache and false tells
        /// the caller to search and refill; group "A" then "B" reloads, "A" twice does not.
        /// </summary>
        private bool FilterLoaded(FunctionFilter newFilter, ref FunctionFilter oldFilter)
        {
            if (newFilter.Workspace != oldFilter.Workspace ||
                newFilter.Groupname != oldFilter.Groupname ||
                newFilter.Functionname != oldFilter.Functionname)
            {
                //"reload"
                oldFilter = newFilter;
                return false;
            }

            return true;
        }

        private void cbUsergroups_TextChanged(object sender, EventArgs e)
        {
            // Removes the placeholder from the user-group text, so "<Select or enter value>S"
            // becomes "S", and SetInitialLists restores it if the box is left empty. The handler
            // is detached meanwhile because assigning Text here raises TextChanged again.
            ComboBox Sender = sender as ComboBox;
            if (Sender != null)
            {
                //avoid recursive calls
                Sender.TextChanged -= cbUsergroups_TextChanged;

                try
                {
                    Sender.Text = Sender.Text.Replace(InitialListValue, "");
                    this.SetInitialLists(false);
                }
                finally
                {
                    Sender.TextChanged += cbUsergroups_TextChanged;
                }
            }
        }

        /// <summary>
        /// Any change of the workspace box resets both combo boxes to the placeholder, dropping the
        /// chosen group and query.
        /// </summary>
        private void cbWorkspace_CheckedChanged(object sender, EventArgs e)
        {
            this.SetInitialLists(true);
        }

        /// <summary>
        /// Choosing a group from the list resets the query name to the placeholder, so the next
        /// query search uses only the group.
        /// </summary>
        private void cbUsergroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.cbQueryNames.Text = InitialListValue;
        }

        /// <summary>
        /// Return runs the confirm handler, which may close with OK or Cancel or show a message;
        /// Escape closes with Cancel.
        /// </summary>
        private void frmAddQueryFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.pictureBox3_Click(null, null);
            }
            if (e.KeyCode == Keys.Escape)
            {
                this.pictureBox2_Click(null, null);
            }
        }
    }
}

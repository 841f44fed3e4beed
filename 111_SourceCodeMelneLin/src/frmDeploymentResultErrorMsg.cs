/*
 * Shows deployment results in a dialog by sorting each compiler error in the results into an
 * errors grid or a warnings grid, based on its IsWarning flag. Setting Results, directly or
 * through the second constructor, clears both grids, refills them and puts the counts on the page
 * captions. The copy button builds a plain-text report from the same collection. It is enabled
 * only once a non-null result has been loaded. OK closes the form.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SourceCode.Workflow.Common;

namespace SourceCode.MelneLin {
	/// <summary>
	/// The frmDeploymentResultErrorMsg will allow you to view the
	/// errors that occured during the Validation and Deployment
	/// process.
	/// </summary>
	public class frmDeploymentResultErrorMsg : ComponentFactory.Krypton.Toolkit.KryptonForm {
		/// <summary>
		/// Backing field for Results; when it is null, the grids stay empty and copying stays
		/// disabled.
		/// </summary>
		private SourceCode.Framework.Deployment.DeploymentResults _results;
		private System.ComponentModel.IContainer components;
		private ComponentFactory.Krypton.Toolkit.KryptonManager kryptonManager;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btnOK;
		private ComponentFactory.Krypton.Navigator.KryptonNavigator ResultsNavigator;
		private ComponentFactory.Krypton.Navigator.KryptonPage ErrorsPage;
		private ComponentFactory.Krypton.Navigator.KryptonPage WarningsPage;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btnCopyToClipboard;
		private ComponentFactory.Krypton.Toolkit.KryptonDataGridView dataGridViewError;
		private DataGridViewTextBoxColumn dataGridViewErrorColumnDescription;
		private DataGridViewTextBoxColumn dataGridViewErrorColumnFilename;
		private ComponentFactory.Krypton.Toolkit.KryptonDataGridView dataGridViewWarning;
		private DataGridViewTextBoxColumn dataGridViewWarningColumnDescription;
		private DataGridViewTextBoxColumn dataGridViewWarningColumnFilename;

		/// <summary>
		/// Default constructor
		/// </summary>
		public frmDeploymentResultErrorMsg() {
			this.InitializeComponent();
		}

		/// <summary>
		/// Constructor that can also set the <see cref="DeploymentResults"/>
		/// </summary>
		/// <param name="results"><see cref="DeploymentResults"/> object</param>
		public frmDeploymentResultErrorMsg(SourceCode.Framework.Deployment.DeploymentResults results):this() {
			// Assigning through the property after this() has built the controls fills the grids,
			// because Initialize needs those controls to exist.
			this.Results = results;
		}

		/// <summary>
		/// Deployment results
		/// </summary>
		public SourceCode.Framework.Deployment.DeploymentResults Results {
			get { return _results; }
			set {
				// The field is assigned first because Initialize reads it back through Results.
				this._results = value; this.Initialize();
			}
		}

		private void Initialize() {
			this.dataGridViewError.Rows.Clear();
			this.dataGridViewWarning.Rows.Clear();
			this.btnCopyToClipboard.Enabled = false;

			if (this.Results != null) {
				int errorCount = 0;
				int warningCount = 0;
				foreach (System.CodeDom.Compiler.CompilerError err in this.Results.Errors) {
					ComponentFactory.Krypton.Toolkit.KryptonDataGridView dataGridView = null;
					if (err.IsWarning) {
						dataGridView = this.dataGridViewWarning;
						warningCount++;
					}
					else {
						dataGridView = this.dataGridViewError;
						errorCount++;
					}

					DataGridViewRow row = new DataGridViewRow();
					// Line breaks in the text become spaces, so each row reads as one paragraph.
					// The file column drops the directory and extension, so "C:\x\Proc.kprx" shows
					// as "Proc".
					row.CreateCells(dataGridView, new object[] {err.ErrorText.Replace("\r\n", " "), Path.GetFileNameWithoutExtension(err.FileName)});
					dataGridView.Rows.Add(row);
				}

				// Puts the count in front of the caption, so three errors turn "Error(s)" into "3
				// Error(s)".
				this.ErrorsPage.Text = string.Format("{0} {1}", errorCount.ToString(), this.ErrorsPage.Text);
				this.WarningsPage.Text = string.Format("{0} {1}", warningCount.ToString(), this.WarningsPage.Text);

				this.btnCopyToClipboard.Enabled = true;
			}
		}

		private void btnOK_Click(object sender, EventArgs e) {
			this.Close();
		}

		private void btnCopyToClipboard_Click(object sender, EventArgs e) {
			try {
				if (this.Results != null) {
					Clipboard.Clear();
					int errorCount = 0;
					string errorText = string.Empty;
					int warningCount = 0;
					string warningText = string.Empty;
					foreach (System.CodeDom.Compiler.CompilerError err in this.Results.Errors) {
						if (err.IsWarning) {
							// Entries are appended one after another in the form "(Proc) text".
							warningText += string.Format("({0}) {1}", Path.GetFileNameWithoutExtension(err.FileName), err.ErrorText);
							warningCount++;
						}
						else {
							errorText += string.Format("({0}) {1}", Path.GetFileNameWithoutExtension(err.FileName), err.ErrorText);
							errorCount++;
							
						}
					}
					
					// For 1 error and 0 warnings this gives "1 Error(s)", the error text, a blank
					// line, "0 Warnings(s)" and an empty last line.
					Clipboard.SetText(string.Format("{0} Error(s)\r\n{1}\r\n\r\n{2} Warnings(s)\r\n{3}\r\n", errorCount.ToString(), 
						errorText, warningCount.ToString(), warningText));
				}
			}
			catch (Exception ex) {
				// Any exception, such as the clipboard being busy, is shown with its message
				// instead of being raised.
				Shared.ShowErrorMessage(Resources.Resource2.String_Exception_Title,ex.Message);
			}
		}

		protected override void Dispose(bool disposing) {
			// components owns the KryptonManager created in InitializeComponent.
			if (disposing && this.components != null) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out a panel holding a two-page navigator, one read-only two-column grid per page,
		/// and the OK and copy buttons with their click handlers.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			DataGridViewCellStyle errorDescriptionCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle warningDescriptionCellStyle = new DataGridViewCellStyle();
			this.kryptonManager = new ComponentFactory.Krypton.Toolkit.KryptonManager(this.components);
			this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.btnCopyToClipboard = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.ResultsNavigator = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
			this.ErrorsPage = new ComponentFactory.Krypton.Navigator.KryptonPage();
			this.dataGridViewError = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
			this.dataGridViewErrorColumnDescription = new DataGridViewTextBoxColumn();
			this.dataGridViewErrorColumnFilename = new DataGridViewTextBoxColumn();
			this.WarningsPage = new ComponentFactory.Krypton.Navigator.KryptonPage();
			this.dataGridViewWarning = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
			this.dataGridViewWarningColumnDescription = new DataGridViewTextBoxColumn();
			this.dataGridViewWarningColumnFilename = new DataGridViewTextBoxColumn();
			this.btnOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
			this.kryptonPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ResultsNavigator)).BeginInit();
			this.ResultsNavigator.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ErrorsPage)).BeginInit();
			this.ErrorsPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewError)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.WarningsPage)).BeginInit();
			this.WarningsPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewWarning)).BeginInit();
			this.SuspendLayout();
			// 
			// kryptonPanel
			// 
			this.kryptonPanel.Controls.Add(this.btnCopyToClipboard);
			this.kryptonPanel.Controls.Add(this.ResultsNavigator);
			this.kryptonPanel.Controls.Add(this.btnOK);
			this.kryptonPanel.Dock = DockStyle.Fill;
			this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
			this.kryptonPanel.Name = "kryptonPanel";
			this.kryptonPanel.Size = new System.Drawing.Size(637, 266);
			this.kryptonPanel.TabIndex = 0;
			// 
			// btnCopyToClipboard
			// 
			this.btnCopyToClipboard.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.btnCopyToClipboard.Location = new System.Drawing.Point(4, 233);
			this.btnCopyToClipboard.Name = "btnCopyToClipboard";
			this.btnCopyToClipboard.Size = new System.Drawing.Size(113, 29);
			this.btnCopyToClipboard.TabIndex = 7;
			this.btnCopyToClipboard.Text = "Copy to Clipboard";
			this.btnCopyToClipboard.Values.ExtraText = string.Empty;
			this.btnCopyToClipboard.Values.Image = null;
			this.btnCopyToClipboard.Values.ImageStates.ImageCheckedNormal = null;
			this.btnCopyToClipboard.Values.ImageStates.ImageCheckedPressed = null;
			this.btnCopyToClipboard.Values.ImageStates.ImageCheckedTracking = null;
			this.btnCopyToClipboard.Values.Text = "Copy to Clipboard";
			this.btnCopyToClipboard.Click += new EventHandler(this.btnCopyToClipboard_Click);
			// 
			// ResultsNavigator
			// 
			this.ResultsNavigator.Button.ButtonDisplayLogic = ComponentFactory.Krypton.Navigator.ButtonDisplayLogic.None;
			this.ResultsNavigator.Button.CloseButton.ExtraText = string.Empty;
			this.ResultsNavigator.Button.CloseButton.Image = null;
			this.ResultsNavigator.Button.CloseButton.Text = string.Empty;
			this.ResultsNavigator.Button.CloseButton.UniqueName = "60B00DBAF0DF4CE460B00DBAF0DF4CE4";
			this.ResultsNavigator.Button.CloseButtonAction = ComponentFactory.Krypton.Navigator.CloseButtonAction.None;
			this.ResultsNavigator.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
			this.ResultsNavigator.Button.ContextButton.ExtraText = string.Empty;
			this.ResultsNavigator.Button.ContextButton.Image = null;
			this.ResultsNavigator.Button.ContextButton.Text = string.Empty;
			this.ResultsNavigator.Button.ContextButton.UniqueName = "EE01B3AE7F274FFDEE01B3AE7F274FFD";
			this.ResultsNavigator.Button.NextButton.ExtraText = string.Empty;
			this.ResultsNavigator.Button.NextButton.Image = null;
			this.ResultsNavigator.Button.NextButton.Text = string.Empty;
			this.ResultsNavigator.Button.NextButton.UniqueName = "5DBC4D7F29AA4C765DBC4D7F29AA4C76";
			this.ResultsNavigator.Button.PreviousButton.ExtraText = string.Empty;
			this.ResultsNavigator.Button.PreviousButton.Image = null;
			this.ResultsNavigator.Button.PreviousButton.Text = string.Empty;
			this.ResultsNavigator.Button.PreviousButton.UniqueName = "42E69A6CE25742AC42E69A6CE25742AC";
			this.ResultsNavigator.Header.HeaderValuesPrimary.Description = string.Empty;
			this.ResultsNavigator.Header.HeaderValuesPrimary.Heading = "(Empty)";
			this.ResultsNavigator.Header.HeaderValuesPrimary.Image = null;
			this.ResultsNavigator.Header.HeaderValuesSecondary.Description = string.Empty;
			this.ResultsNavigator.Header.HeaderValuesSecondary.Heading = " ";
			this.ResultsNavigator.Header.HeaderValuesSecondary.Image = null;
			this.ResultsNavigator.Location = new System.Drawing.Point(3, 3);
			this.ResultsNavigator.Name = "ResultsNavigator";
			this.ResultsNavigator.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
				this.ErrorsPage,
				this.WarningsPage});
			this.ResultsNavigator.SelectedIndex = 0;
			this.ResultsNavigator.Size = new System.Drawing.Size(629, 225);
			this.ResultsNavigator.TabIndex = 6;
			this.ResultsNavigator.Text = "ResultsNavigator";
			// 
			// ErrorsPage
			// 
			this.ErrorsPage.Controls.Add(this.dataGridViewError);
			this.ErrorsPage.LastVisibleSet = true;
			this.ErrorsPage.MinimumSize = new System.Drawing.Size(50, 50);
			this.ErrorsPage.Name = "ErrorsPage";
			this.ErrorsPage.Size = new System.Drawing.Size(627, 198);
			this.ErrorsPage.Text = "Error(s)";
			this.ErrorsPage.ToolTipTitle = "Errors";
			this.ErrorsPage.UniqueName = "A549F8E8B7924A88A549F8E8B7924A88";
			// 
			// dataGridViewError
			// 
			this.dataGridViewError.AllowUserToAddRows = false;
			this.dataGridViewError.AllowUserToDeleteRows = false;
			this.dataGridViewError.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCells;
			this.dataGridViewError.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewError.Columns.AddRange(new DataGridViewColumn[] {
				this.dataGridViewErrorColumnDescription,
				this.dataGridViewErrorColumnFilename});
			this.dataGridViewError.Dock = DockStyle.Fill;
			this.dataGridViewError.Location = new System.Drawing.Point(0, 0);
			this.dataGridViewError.Name = "dataGridViewError";
			this.dataGridViewError.ReadOnly = true;
			this.dataGridViewError.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.dataGridViewError.Size = new System.Drawing.Size(627, 198);
			this.dataGridViewError.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridBackgroundList;
			this.dataGridViewError.TabIndex = 0;
			// 
			// dataGridViewErrorColumnDescription
			// 
			this.dataGridViewErrorColumnDescription.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			errorDescriptionCellStyle.WrapMode = DataGridViewTriState.True;
			this.dataGridViewErrorColumnDescription.DefaultCellStyle = errorDescriptionCellStyle;
			this.dataGridViewErrorColumnDescription.HeaderText = "Description";
			this.dataGridViewErrorColumnDescription.Name = "dataGridViewErrorColumnDescription";
			this.dataGridViewErrorColumnDescription.ReadOnly = true;
			// 
			// dataGridViewErrorColumnFilename
			// 
			this.dataGridViewErrorColumnFilename.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
			this.dataGridViewErrorColumnFilename.HeaderText = "Filename";
			this.dataGridViewErrorColumnFilename.Name = "dataGridViewErrorColumnFilename";
			this.dataGridViewErrorColumnFilename.ReadOnly = true;
			this.dataGridViewErrorColumnFilename.Width = 84;
			// 
			// WarningsPage
			// 
			this.WarningsPage.Controls.Add(this.dataGridViewWarning);
			this.WarningsPage.LastVisibleSet = true;
			this.WarningsPage.MinimumSize = new System.Drawing.Size(50, 50);
			this.WarningsPage.Name = "WarningsPage";
			this.WarningsPage.Size = new System.Drawing.Size(627, 198);
			this.WarningsPage.Text = "Warning(s)";
			this.WarningsPage.ToolTipTitle = "Warnings";
			this.WarningsPage.UniqueName = "469A433D331042F4469A433D331042F4";
			// 
			// dataGridViewWarning
			// 
			this.dataGridViewWarning.AllowUserToAddRows = false;
			this.dataGridViewWarning.AllowUserToDeleteRows = false;
			this.dataGridViewWarning.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCells;
			this.dataGridViewWarning.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewWarning.Columns.AddRange(new DataGridViewColumn[] {
				this.dataGridViewWarningColumnDescription,
				this.dataGridViewWarningColumnFilename});
			this.dataGridViewWarning.Dock = DockStyle.Fill;
			this.dataGridViewWarning.Location = new System.Drawing.Point(0, 0);
			this.dataGridViewWarning.Name = "dataGridViewWarning";
			this.dataGridViewWarning.ReadOnly = true;
			this.dataGridViewWarning.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.dataGridViewWarning.Size = new System.Drawing.Size(627, 198);
			this.dataGridViewWarning.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridBackgroundList;
			this.dataGridViewWarning.TabIndex = 1;
			// 
			// dataGridViewWarningColumnDescription
			// 
			this.dataGridViewWarningColumnDescription.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			warningDescriptionCellStyle.WrapMode = DataGridViewTriState.True;
			this.dataGridViewWarningColumnDescription.DefaultCellStyle = warningDescriptionCellStyle;
			this.dataGridViewWarningColumnDescription.HeaderText = "Description";
			this.dataGridViewWarningColumnDescription.Name = "dataGridViewWarningColumnDescription";
			this.dataGridViewWarningColumnDescription.ReadOnly = true;
			// 
			// dataGridViewWarningColumnFilename
			// 
			this.dataGridViewWarningColumnFilename.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
			this.dataGridViewWarningColumnFilename.HeaderText = "Filename";
			this.dataGridViewWarningColumnFilename.Name = "dataGridViewWarningColumnFilename";
			this.dataGridViewWarningColumnFilename.ReadOnly = true;
			this.dataGridViewWarningColumnFilename.Width = 84;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.btnOK.Location = new System.Drawing.Point(557, 234);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(77, 29);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			this.btnOK.Values.ExtraText = string.Empty;
			this.btnOK.Values.Image = null;
			this.btnOK.Values.ImageStates.ImageCheckedNormal = null;
			this.btnOK.Values.ImageStates.ImageCheckedPressed = null;
			this.btnOK.Values.ImageStates.ImageCheckedTracking = null;
			this.btnOK.Values.Text = "OK";
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// frmDeploymentResultErrorMsg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(637, 266);
			this.Controls.Add(this.kryptonPanel);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "frmDeploymentResultErrorMsg";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Error List";
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
			this.kryptonPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ResultsNavigator)).EndInit();
			this.ResultsNavigator.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ErrorsPage)).EndInit();
			this.ErrorsPage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewError)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.WarningsPage)).EndInit();
			this.WarningsPage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewWarning)).EndInit();
			this.ResumeLayout(false);
		}
	}
}

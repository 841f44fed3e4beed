/*
 * A dialog page that lists every Variable in a Model, with add, edit and delete buttons, for a
 * host that drives it through IPage. SetProvider must run before Activate, because Activate and
 * the selection handler use the host and UI services it resolves. Activate sets labels, hides add
 * and delete in deployment mode, fills the list and may show a popup. Add and edit open
 * NewEditVariable in a hosted dialog and patch the list row in place. Delete queues work on the
 * async task manager and records in ReloadModel whether the model changed. Finish exposes the
 * chosen row through SelectedVariable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
	[UIResizeOverride]
	public class Variables : UserControl, IPage
	{
		private IServiceProvider _provider;
		private IUIFrameworkService _uiService;
		private IDialogHostService _hostService;
		private IAsyncTaskManagerService _uiAsyncService;
		private Model _model;
		/// <summary>
		/// When set, the add dialog is built around this variable, and Finish and ValidateAccept
		/// demand a selection that suits it.
		/// </summary>
		private Variable _variableContext;
		private Variable _selectedVariable;
		/// <summary>
		/// Hides the add and delete buttons in Activate, and makes an edit run inside a changeset
		/// that is committed afterwards.
		/// </summary>
		private bool _isDeployment;
		/// <summary>
		/// Written inside the queued delete task from the visitor's ModelChanged flag.
		/// </summary>
		private bool _reloadModel;
		private bool _showPopup;

		#region Controls

		private IContainer components;
		private ToolStrip tsVariableActions;
		private ToolStripButton tsbAddVariable;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton tsbEditVariable;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton tsbDeleteVariable;
		private ListView lvVariables;
		private ColumnHeader chName;
		private ColumnHeader chType;
		private ColumnHeader chValue;
		private ColumnHeader chStatus;

		#endregion

		public Variables(Model model)
		{
			_model = model;

			InitializeComponent();

			// Passed on to the add and edit dialogs so they share this page's help topic.
			HelpID = 70006;
		}

		public Variables(Model model, bool showPopup, bool isDeployment)
			: this(model)
		{
			_isDeployment = isDeployment;
			_showPopup = showPopup;
		}

		public Variables(Model model, Variable variableContext, bool isDeployment)
			: this(model)
		{
			_isDeployment = isDeployment;
			_variableContext = variableContext;
		}

		public bool ReloadModel
		{
			get { return _reloadModel; }
		}

		public Variable SelectedVariable
		{
			get { return _selectedVariable; }
		}

		/// <summary>
		/// Rebuilds every row from the model, re-entering itself through Invoke when called off the
		/// UI thread. Columns are name, display type, current value and a usage text built from the
		/// count of referencing items.
		/// </summary>
		void PopulateVariablesView()
		{
			if (InvokeRequired)
			{
				Invoke((MethodInvoker)delegate
				{
					PopulateVariablesView();
				});
			}
			else
			{
				lvVariables.Items.Clear();

				foreach (Variable variable in _model.OfType<Variable>())
				{
					int refCount = _model.GetItemReferenceIds(variable.Id).Count();
					// A variable without a value shows an empty cell instead of resolving a
					// reference.
					string value = variable.Value != null ? variable.Value.GetValueRefFromReference().Value.ToString() : string.Empty;
					ListViewItem item = new ListViewItem(new string[]
					{
						variable.Name, GetNameFromReturnTypeName(variable.ReturnType.Name), value,
						string.Format(Resources.VariablesUsedBy, refCount.ToString())
					});

					item.Tag = variable;
					lvVariables.Items.Add(item);
				}

				// Clearing the items removes any selection, so edit and delete must be switched
				// off here.
				if (lvVariables.SelectedItems.Count == 0)
				{
					tsbEditVariable.Enabled = false;
					tsbDeleteVariable.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
		/// DataType member. Example: "Int" maps to "Integer", "Number" to "Long", "DateTime" to
		/// "Date", and any other valid name comes back unchanged.
		/// </summary>
		private string GetNameFromReturnTypeName(string returnTypeName)
		{
			DataType type = (DataType)Enum.Parse(typeof(DataType), returnTypeName);

			switch (type)
			{
				case DataType.Int:
					return "Integer";
				case DataType.Number:
					return "Long";
				case DataType.DateTime:
					return "Date";
				default:
					return returnTypeName;
			}
		}

		/// <summary>
		/// Edit and delete follow whether a row is selected, and the host is told to re-evaluate
		/// its own buttons; _hostService comes from SetProvider.
		/// </summary>
		private void lvVariables_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lvVariables.SelectedItems.Count > 0)
			{
				tsbEditVariable.Enabled = true;
				tsbDeleteVariable.Enabled = true;
				_hostService.RefreshButtonState();
			}
			else
			{
				tsbEditVariable.Enabled = false;
				tsbDeleteVariable.Enabled = false;
				_hostService.RefreshButtonState();
			}
		}

		/// <summary>
		/// The dialog is created from the model itself rather than from _provider, unlike the edit
		/// handler.
		/// </summary>
		private void tsbAddVariable_Click(object sender, EventArgs e)
		{
			using (var dialogHost = UIManagerService.CreateDialog(_model))
			{
				NewEditVariable sc;

				if (_variableContext != null)
				{
					sc = new NewEditVariable(_variableContext, _model);
				}
				else
				{
					sc = new NewEditVariable(_model);
				}

				sc.HelpID = HelpID;
				dialogHost.CalculateSize = true;
				dialogHost.Page = sc;
				dialogHost.BorderStyle = FormBorderStyle.FixedDialog;

				if (dialogHost.ShowDialog(this) == DialogResult.OK)
				{
					Variable newVar = sc.Variable;

					// The usage count for the new row comes from model items of type Variable
					// equal to the new variable's reference, not from GetItemReferenceIds.
					IEnumerable<INamedItem> val = _model.Where(x => x.ItemType == ItemTypes.Variable
						&& newVar.GetReference().Equals(x));

					var item = new ListViewItem(new string[]
					{
						newVar.Name, GetNameFromReturnTypeName(newVar.ReturnType.Name),
						newVar.Value != null ? newVar.Value.GetValueRefFromReference().Value.ToString() : string.Empty,
						string.Format(Resources.VariablesUsedBy, val.Count().ToString())
					});

					item.Tag = newVar;
					lvVariables.Items.Add(item);

					// Rows are matched by name. Setting Selected raises SelectedIndexChanged,
					// which enables edit and delete.
					foreach (ListViewItem i in lvVariables.Items)
					{
						if (i.Text.Equals(sc.Variable.Name))
						{
							i.Selected = true;
						}
					}
				}
			}
		}

		private void tsbEditVariable_Click(object sender, EventArgs e)
		{
			using (var dialogHost = UIManagerService.CreateDialog(_provider))
			{
				// Assumes one row is selected; the button is only enabled while a selection
				// exists.
				ListViewItem lvItem = lvVariables.SelectedItems[0];
				var sc = new NewEditVariable((Variable)lvItem.Tag, _model, true, _isDeployment);
				sc.HelpID = HelpID;

				dialogHost.CalculateSize = true;
				dialogHost.Page = sc;
				dialogHost.BorderStyle = FormBorderStyle.FixedDialog;

				IModelChangeset changeset = null;

				if (_isDeployment)
				{
					// In deployment mode the changeset is opened before the dialog, so edits made
					// in the dialog fall inside it.
					changeset = _model.GetService<IChangesetManagerService>()
						.Create(Resources.AsyncUpdatingVariablesDescription);
				}

				if (dialogHost.ShowDialog() == DialogResult.OK)
				{
					// Only the name and value cells are rewritten; the type and usage cells keep
					// their earlier text.
					lvItem.SubItems[0].Text = sc.Variable.Name;
					lvItem.SubItems[2].Text = sc.Variable.Value != null ? sc.Variable.Value.GetValueRefFromReference().Value.ToString() : string.Empty;
					lvItem.Tag = sc.Variable;
				}

				// Committed whether the dialog returned OK or not, then disposed.
				if (changeset != null)
				{
					using (changeset)
					{
						changeset.Commit();
					}
				}
			}
		}

		private void lvVariables_ItemActivate(object sender, EventArgs e)
		{
			// Row activation, as set by the TwoClick activation mode, opens the same edit dialog.
			tsbEditVariable_Click(sender, e);
		}

		private void tsbDeleteVariable_Click(object sender, EventArgs e)
		{
			var variableToDelete = (Variable)lvVariables.SelectedItems[0].Tag;

			DialogResult dr = _uiService.ShowMessage(string.Format(Resources.VariableWarningForDelete,
				variableToDelete.Name), "Warning", MessageBoxIcon.Warning, ExtendedMessageBoxButtons.YesNo, this.FindForm());

			if (dr == DialogResult.Yes)
			{
				Application.DoEvents();

				// If the async service is missing or unavailable, nothing is deleted and the row
				// stays; only the cursor is reset.
				if (_uiAsyncService != null && _uiAsyncService.IsAvailable)
				{
					_uiAsyncService.Enqueue(QueuePriority.Normal, Resources.DeletingVariable, (Action)(() =>
					{
						using (var visitor = new VariableDeleteVisitor(_provider.GetRequiredService<IQueryContext>()))
						{
							visitor.DeleteVariable(variableToDelete);
							_reloadModel = visitor.ModelChanged;
						}
					}));

					// The row is removed right away, before the queued delete has run.
					lvVariables.Items.Remove(lvVariables.SelectedItems[0]);

					Cursor = Cursors.WaitCursor;

					// Pumps messages until the queue is idle, so the method returns only after the
					// delete task has finished and _reloadModel is set.
					while (_uiAsyncService.IsProcessing)
					{
						Application.DoEvents();
					}
				}

				Cursor = Cursors.Default;
			}
		}

		#region IPage Members

		public bool SetMinimumSizeToInitialSize
		{
			get; set;
		}

		public bool ValidateCancel()
		{
			return true;
		}

		public override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}

		/// <summary>
		/// Passing null clears all three services; a later Activate would then fail on
		/// _hostService.
		/// </summary>
		public void SetProvider(IServiceProvider parentProvider)
		{
			_provider = parentProvider;
			if (_provider != null)
			{
				_uiService = _provider.GetRequiredService<IUIFrameworkService>();
				_hostService = _provider.GetRequiredService<IDialogHostService>();
				_uiAsyncService = _provider.GetRequiredService<IAsyncTaskManagerService>();
			}
			else
			{
				_uiService = null;
				_hostService = null;
				_uiAsyncService = null;
			}
		}

		public void Activate()
		{
			if (_isDeployment)
			{
				tsbDeleteVariable.Visible = false;
				toolStripSeparator2.Visible = false;
				tsbAddVariable.Visible = false;
				toolStripSeparator1.Visible = false;
			}

			Text = string.Format("{0}", Resources.VariablesDisplay);

			tsbAddVariable.Text = Resources.VariableAdd;
			tsbAddVariable.Image = Resources.AddVariable16;
			tsbAddVariable.ToolTipText = Resources.ToolTipAddVariable;

			tsbEditVariable.Text = Resources.VariableEdit;
			tsbEditVariable.Image = Resources.EditVariable16;
			tsbEditVariable.Enabled = false;
			tsbEditVariable.ToolTipText = Resources.ToolTipEditVariable;

			tsbDeleteVariable.Text = Resources.VariableDelete;
			tsbDeleteVariable.Image = Resources.DeleteVariable16;
			tsbDeleteVariable.Enabled = false;
			tsbDeleteVariable.ToolTipText = Resources.ToolTipDeleteVariable;

			PopulateVariablesView();

			_hostService.RefreshButtonState();

			if (_showPopup)
			{
				_uiService.ShowMessage(Resources.VariablesBeforeDeploymentMessage, Text,
					ExtendedMessageBoxButtons.OK, this.FindForm());
			}
		}

		public void Deactivate()
		{
		}

		public bool IsDirty
		{
			get { return false; }
		}

		public bool Cancel()
		{
			return true;
		}

		/// <summary>
		/// With no selection it accepts and leaves SelectedVariable unchanged. With a context whose
		/// return type differs from the selected variable's, it shows an error and refuses.
		/// </summary>
		public bool Finish()
		{
			if (lvVariables.SelectedItems.Count > 0)
			{
				if (_variableContext != null && !_variableContext.ReturnType.IsEqual(
					((Variable)lvVariables.SelectedItems[0].Tag).ReturnType, ComparisonComparer.Default))
				{
					_uiService.ShowError(Resources.VariableErrorTitle, Resources.VariableErrorLabel,
						string.Format(Resources.VariableAssigningTypeMismatch,
						_variableContext.ReturnType.Name, ((Variable)lvVariables.SelectedItems[0].Tag).ReturnType.Name), this);

					return false;
				}

				_selectedVariable = (Variable)lvVariables.SelectedItems[0].Tag;
			}

			return true;
		}

		public string Description
		{
			get { return string.Empty; }
			set { }
		}

		public int HelpID
		{
			get; set;
		}

		public object GetService(Type serviceType)
		{
			return null;
		}

		#endregion

		/// <summary>
		/// Without a context, accept is always allowed; with one, exactly one row must be selected,
		/// which MultiSelect being off makes the same as any selection.
		/// </summary>
		bool IPage.ValidateAccept()
		{
			if (_variableContext == null)
			{
				return true;
			}

			if (lvVariables.SelectedItems.Count == 1)
			{
				return true;
			}

			return false;
		}

		bool IPage.ValidateClose()
		{
			return ((IPage)this).ValidateCancel();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}
		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Variables));
			this.tsVariableActions = new System.Windows.Forms.ToolStrip();
			this.tsbAddVariable = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbEditVariable = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbDeleteVariable = new System.Windows.Forms.ToolStripButton();
			this.lvVariables = new System.Windows.Forms.ListView();
			this.chName = new System.Windows.Forms.ColumnHeader();
			this.chType = new System.Windows.Forms.ColumnHeader();
			this.chValue = new System.Windows.Forms.ColumnHeader();
			this.chStatus = new System.Windows.Forms.ColumnHeader();

			this.tsVariableActions.SuspendLayout();
			this.SuspendLayout();
			this.tsVariableActions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																				  this.tsbAddVariable,
																				  this.toolStripSeparator1,
																				  this.tsbEditVariable,
																				  this.toolStripSeparator2,
																				  this.tsbDeleteVariable});
			this.tsVariableActions.Location = new System.Drawing.Point(0, 0);
			this.tsVariableActions.Name = "tsVariableActions";
			this.tsVariableActions.Size = new System.Drawing.Size(784, 25);
			this.tsVariableActions.TabIndex = 0;
			this.tsVariableActions.Text = "toolStrip1";
			this.tsbAddVariable.Image = ((System.Drawing.Image)(resources.GetObject("tsbAddVariable.Image")));
			this.tsbAddVariable.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbAddVariable.Name = "tsbAddVariable";
			this.tsbAddVariable.Size = new System.Drawing.Size(23, 22);
			this.tsbAddVariable.Click += new System.EventHandler(this.tsbAddVariable_Click);
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			this.tsbEditVariable.Image = ((System.Drawing.Image)(resources.GetObject("tsbEditVariable.Image")));
			this.tsbEditVariable.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbEditVariable.Name = "tsbEditVariable";
			this.tsbEditVariable.Size = new System.Drawing.Size(23, 22);
			this.tsbEditVariable.Click += new System.EventHandler(this.tsbEditVariable_Click);
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			this.tsbDeleteVariable.Image = ((System.Drawing.Image)(resources.GetObject("tsbDeleteVariable.Image")));
			this.tsbDeleteVariable.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbDeleteVariable.Name = "tsbDeleteVariable";
			this.tsbDeleteVariable.Size = new System.Drawing.Size(23, 22);
			this.tsbDeleteVariable.Click += new System.EventHandler(this.tsbDeleteVariable_Click);
			this.lvVariables.Activation = System.Windows.Forms.ItemActivation.TwoClick;
			this.lvVariables.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lvVariables.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																			 this.chName,
																			 this.chType,
																			 this.chValue,
																			 this.chStatus});
			this.lvVariables.FullRowSelect = true;
			this.lvVariables.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvVariables.Location = new System.Drawing.Point(3, 28);
			this.lvVariables.MultiSelect = false;
			this.lvVariables.Name = "lvVariables";
			this.lvVariables.Size = new System.Drawing.Size(779, 341);
			this.lvVariables.TabIndex = 1;
			this.lvVariables.UseCompatibleStateImageBehavior = false;
			this.lvVariables.View = System.Windows.Forms.View.Details;
			this.lvVariables.ItemActivate += new System.EventHandler(this.lvVariables_ItemActivate);
			this.lvVariables.SelectedIndexChanged += new System.EventHandler(this.lvVariables_SelectedIndexChanged);
			this.chName.Text = "Name";
			this.chName.Width = 167;
			this.chType.Text = "Type";
			this.chType.Width = 184;
			this.chValue.Text = "Value";
			this.chValue.Width = 206;
			this.chStatus.Text = "Status";
			this.chStatus.Width = 218;

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lvVariables);
			this.Controls.Add(this.tsVariableActions);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "Variables";
			this.Size = new System.Drawing.Size(784, 371);
			this.Load += new System.EventHandler(this.Variables_Load);

			this.tsVariableActions.ResumeLayout(false);
			this.tsVariableActions.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// Shrinks the hosting form by 15 pixels each way and every column by 4 pixels, so the Name
		/// column goes from 167 to 163.
		/// </summary>
		private void Variables_Load(object sender, EventArgs e)
		{
			Form frm = this.FindForm();

			if (frm != null)
			{
				frm.Width = frm.Width - 15;
				frm.Height = frm.Height - 15;
			}

			foreach (ColumnHeader col in lvVariables.Columns)
			{
				col.Width -= 4;
			}
		}
	}
}

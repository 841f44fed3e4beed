/*
 * Presents one workflow data field as an item in the data browser tree and keeps its caption and
 * visibility in step with the field and the browser plugin. The constructor subscribes to the
 * field's PropertyChanged event and to the plugin's category-visibility event. OnContextChanged
 * and Dispose detach these handlers again. Dragging serializes a DataFieldPart to a stream. The
 * context menu offers Edit, which opens a modal form under an undo transaction, and Remove, which
 * refuses fields used by an association and otherwise deletes the field inside a designer
 * transaction after confirmation.
 */
using System;
using SourceCode.Framework.Design;
using System.ComponentModel.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.VisualDesigners.Messages;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using WizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;

using SourceCode.Framework;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	public class DataFieldItem : ObjectBrowserItem, IDisposable
	{
		/*============================================================================
				   Private Declarations
		  ============================================================================*/

		private DataField _dataField;

		/// <summary>
		/// Created lazily by QueryMenu on first use and reused for every later menu; Dispose clears
		/// them.
		/// </summary>
		private ObjectBrowserVerb _mnuEdit;
		private ObjectBrowserVerb _mnuRemove;

		/*============================================================================
				   Constructors
		  ============================================================================*/
		/// <summary>
		/// Constructs a new DataFieldItem
		/// </summary>
		/// <param name="plugin"></param>
		/// <param name="dataField"></param>
		public DataFieldItem(ObjectBrowserPlugin plugin, DataField dataField)
			: base(plugin)
		{
			// Renames of the field reach this item through this subscription, and
			// OnDataFieldPropertyChanged turns them into a new caption.
			_dataField = dataField;
			_dataField.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(OnDataFieldPropertyChanged);

			Text = _dataField.Name;
			AllowQuery = false;
			AllowDrag = true;
			AllowNameEdit = true;

            // This is computed before the plugin lookup below. When no plugin was passed in,
            // CheckIfVisible returns true here, so the item starts visible until the next
            // category-visibility event.
            this.IsVisible = CheckIfVisible(dataField.Category);

			// Without a plugin, the owning Process is found from the field's parent, either
			// directly or through an Activity. The first DataBrowserPlugin registered with that
			// process's object browser service is then adopted.
			if (this.ObjectBrowserPlugin == null)
			{
				Process process = (dataField.Parent is Process ? dataField.Parent as Process : (dataField.Parent as Activity).Process);
                ObjectBrowserService service = process.GetService(typeof(IObjectBrowserService)) as ObjectBrowserService;
				foreach (IObjectBrowserPlugin pl in service.ObjectBrowserPluginsManager.ObjectBrowserPlugins)
				{
					if (pl is DataBrowserPlugin)
					{
						plugin = pl as ObjectBrowserPlugin;
						this.ObjectBrowserPlugin = plugin;
						break;
					}
				}
			}
            // This subscription needs ObjectBrowserPlugin to be a DataBrowserPlugin by this point,
            // either passed in or found by the search above.
            this.DataBrowserPlugin.FieldCategoryVisibilityChanged += new EventHandler<FieldCategoryVisibilityEventArgs>(OnFieldCategoryVisibilityChanged);
		}

		/*============================================================================
				   Public Properties
		  ============================================================================*/

		/// <summary>
		/// Gets or sets the underlying data field
		/// </summary>
		public DataField DataField
		{
			get { return _dataField; }
			private set { _dataField = value; }
		}

		/*============================================================================
				   Public Drag and Drop Members
		  ============================================================================*/
		/// <summary>
		/// Gets the drag and drop data for this data field
		/// </summary>
		public override object DragData
		{
			get 
			{
				DataFieldPart dataFieldPart = new DataFieldPart(DataField);
                dataFieldPart.SaveParentProcessInfo = true;
                // Only global fields get IsList set. It is true when the browser's context is a
                // succeeding rule, event succeeding rule or line rule, and false in any other
                // context. Other scopes keep the part's own default.
                if (DataField.Scope == FieldScope.Global)
                {
                    if (ObjectBrowserPlugin.Context is SucceedingRule || ObjectBrowserPlugin.Context is EventSucceedingRule || ObjectBrowserPlugin.Context is LineRule)
                    {
                        dataFieldPart.IsList = true;
                    }
                    else
                        dataFieldPart.IsList = false;
                }
				// The part is cloned to a stream so the drop target receives a persistable copy in
				// the format named by DragDataFormat.
				return dataFieldPart.CloneToStream(); 
			}
		}

		/// <summary>
		/// Gets a clip board format that specifies what type of drag data
		/// this item is providing
		/// </summary>
		public override string DragDataFormat
		{
			get { return ClipBoardFormats.CF_PersistableObjectFormat; }
		}

		/*============================================================================
				   Public ObjectBrowserItem Members
		  ============================================================================*/
		/// <summary>
		/// Gets the description of this data field.
		/// </summary>
		public override string Description
		{
			get
			{
				string description = string.Empty;
				// A null value gives an empty tooltip, and a value whose text is empty shows only
				// the type. Otherwise the type and value resource lines are joined by a newline
				// and formatted with TypeName, then Value.
				if (DataField.Value != null)
				{
					if (!string.IsNullOrEmpty(DataField.Value.ToString()))
						description = String.Format(Resources.ToolTip_Type + "\n" + Resources.ToolTip_Value, DataField.TypeName, DataField.Value);
					else
						description = String.Format(Resources.ToolTip_Type, DataField.TypeName);
				}
				return description;
			}
		}

		/// <summary>
		/// Allows the object browser item to add its own verbs to the context 
		/// menu that appears.
		/// </summary>
		/// <param name="e">Event args about the context menu</param>
		public override void QueryMenu(QueryMenuEventArgs e)
		{
			// The null checks make the verbs one-time objects, so each menu opening adds the same
			// two instances to e.Verbs.
			if (_mnuEdit == null)
				_mnuEdit = new ObjectBrowserVerb(Resources.MenuItemText_Edit, new EventHandler(Edit_Click));
			if (_mnuRemove == null)
				_mnuRemove = new ObjectBrowserVerb(Resources.MenuItemText_Remove, new EventHandler(Remove_Click));

			e.Verbs.Add(_mnuEdit);
			e.Verbs.Add(_mnuRemove);
		}

        private void OnFieldCategoryVisibilityChanged(object sender, FieldCategoryVisibilityEventArgs e)
        {
            // The event's own category is not consulted; the item rechecks its field's current
            // category against the plugin's whole visibility map.
            if (CheckIfVisible(DataField.Category))
                this.IsVisible = true;
            else
                this.IsVisible = false;
        }

        private bool CheckIfVisible(string category)
        {
            // Without a plugin or a category, the item is shown. Otherwise only an explicit false
            // entry hides it: with a map holding Hidden=false, category Hidden gives false, while
            // a category absent from the map gives true.
            if (this.DataBrowserPlugin == null || category == null)
            {
                return true;
            }

            return !this.DataBrowserPlugin.FieldCategoryVisibility.ContainsKey(category)
                   || this.DataBrowserPlugin.FieldCategoryVisibility[category];
        }

        private DataBrowserPlugin DataBrowserPlugin
        {
            get { return this.ObjectBrowserPlugin as DataBrowserPlugin; }
        }

		#region Private Methods
		private void Edit_Click(object sender, EventArgs e)
		{
			IModalWindow window = null;
			IServiceProvider sp = null;

			// find the service provider
			if (this.DataField.Parent != null)
			{
				if (this.DataField.Parent is Process)
				{
					sp = this.DataField.Parent as IServiceProvider;
				}
				else if (this.DataField.Parent is Activity)
				{
					sp = (this.DataField.Parent as Activity).Process;
				}
			}

			DataFieldAddEditForm3 form = new DataFieldAddEditForm3(DataField);
			window = WizardHost.ModalWindow.ShowModalWindow(this.ObjectBrowserPlugin.WindowHandle, form, new System.Windows.Size(440, 380), false);
            
			// The form is handed its hosting window after the window is created, so the form can
			// drive the window itself.
			form.thisWindows = window;
			
			window.SetTitle(Resources.FormTitleEdit_DataFieldAddEditForm);

			if (sp != null)
			{
				window.EnabledUndoTransaction(sp);
			}

			// Buttons are set up after the title and undo transaction and before Show, placing OK
			// and Cancel in the window's button area.
			window.IsDefaultButtonBehaviourEnabled = true;
			window.CreateButtonArea(true);
			window.ShowButton(ModalWindowButtonTypes.Ok);
			window.ShowButton(ModalWindowButtonTypes.Cancel);
			window.Show();
		}

		private void Remove_Click(object sender, EventArgs e)
		{
			bool associated = false;
			string associationName = string.Empty;
			// Associations link to fields by the string form of the field's Guid. The first
			// matching association property stops both loops and records that association's alias
			// for the error message.
			if (this.ObjectBrowserPlugin != null)
			{
				DataBrowserPlugin plugin = this.ObjectBrowserPlugin as DataBrowserPlugin;
				if (plugin.AssociationsPropertyDefinition != null)
				{
					foreach (SourceCode.Workflow.Design.Associations.Association association in plugin.AssociationsPropertyDefinition.Associations)
					{
						foreach (SourceCode.Workflow.Design.Associations.AssociationProperty assocProp in association.AssociationProperties)
						{
							if (assocProp.DataFieldGuid.Equals(this.DataField.Guid.ToString()))
							{
								associated = true;
								associationName = association.AliasName;
								break;
							}
						}
						if (associated)
							break;
					}
				}
			}
			// A field still used by an association is never removed; the user is told which
			// association holds it.
			if (associated)
			{
				WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error,
					Resources.MessageBoxTitle_General,
					string.Format(Resources.errorAssociationDataField, associationName),
					ModalWindowButtonTypes.Ok);
				return;
			}

			// The transaction opens before the confirmation prompt. Answering No leaves it
			// uncommitted, and disposing an uncommitted DesignerTransaction cancels it.
			using (DesignerTransaction tx = DataBrowserPlugin.CreateTransaction("Delete Data Field", DataBrowserPlugin.GetServiceProvider(this._dataField)))
			{
				if (WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Question, Resources.MessageBoxTitle_General,
					Resources.MessageBoxMessage_DataFieldRemove, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
				{
					// The field is removed from whichever owner holds it, Process or Activity, and
					// the item leaves its tree parent when it has one. A field with neither kind
					// of parent is left in place, though the transaction still commits.
					if (this.DataField.Parent != null && this.DataField.Parent is Process)
					{
						(DataField.Parent as Process).DataFields.Remove(DataField);
						if (this.Parent != null)
						{
							this.Parent.Items.Remove(this);
						}
					}
					else if (DataField.Parent != null && DataField.Parent is Activity)
					{
						(DataField.Parent as Activity).DataFields.Remove(DataField);
						if (this.Parent != null)
						{
							this.Parent.Items.Remove(this);
						}
					}

					tx.Commit();
				}
			} 
		}
		#endregion


		/*============================================================================
				   Protected ObjectBrowserItem Members
		  ============================================================================*/
		/// <summary>
		/// Detaches events from the old context and attaches them to the new
		/// context
		/// </summary>
		/// <param name="oldContext">Old context of this item</param>
		/// <param name="newContext">New context of this item</param>
		protected override void OnContextChanged(object oldContext, object newContext)
		{
			base.OnContextChanged(oldContext, newContext);

			// Leaving a context stops the caption from following renames. Removing a newly built
			// delegate works because delegate equality compares the target and the method.
			if (oldContext != newContext && _dataField != null)
			{
				_dataField.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(OnDataFieldPropertyChanged);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_dataField != null)
				{
					_dataField.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(OnDataFieldPropertyChanged);
				}

                // The plugin handler is detached only while the plugin is a DataBrowserPlugin;
                // otherwise the plugin's subscription would keep this item reachable.
                if (this.DataBrowserPlugin != null)
                {
                    this.DataBrowserPlugin.FieldCategoryVisibilityChanged -=
                        new EventHandler<FieldCategoryVisibilityEventArgs>(OnFieldCategoryVisibilityChanged);
                }
			}
			// These fields are cleared whether or not disposing is true.
			_mnuEdit = null;
			_mnuRemove = null;
			_dataField = null;

			base.Dispose(disposing);
		}

		private void OnDataFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The property-name match ignores case, and the caption takes the text of the new
			// value.
			if (string.Equals(e.PropertyName, "Name", StringComparison.CurrentCultureIgnoreCase))
			{
				this.Text = e.NewValue.ToString();
			}
		}
	}
}

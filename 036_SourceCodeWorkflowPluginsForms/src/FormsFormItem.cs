/*
 * An Object Browser node for one form. Its children are an input-control collection, the form's
 * view instances and its parameters. The data is loaded lazily and cached. Reading Views or
 * Parameters runs PopulateFields, which fills both lists. ClientForm fetches the full form from
 * the Forms client by guid. HasInputControls caches a scan of that form's controls. The
 * constructor reads HasItems, so these lookups can already run while the node is being built.
 * OnLoadItems turns the cached lists into child nodes. RefreshItem, reached through the Refresh
 * verb, clears every cache and child so the next load starts fresh. Dragging produces a FormPart
 * that carries the form's identity and its path in the tree.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using SourceCode.Categories.Client;
using SourceCode.Forms.Client;
using ControlTypeCategory = SourceCode.Forms.Client.ControlTypeCategory;
using SourceCode.Forms.Management;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.EnvironmentSettings.Client;

using SourceCode.Workflow.VisualDesigners;

using WizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.VisualDesigners.Common;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Workflow.Plugins.Forms.Properties;
using SourceCode.Workflow.Common.HostedServers;
using FormsFormInfo = SourceCode.Forms.Management.FormInfo;
using FormParameter = SourceCode.Forms.Management.FormParameter;
using FormsViewInfo = SourceCode.Forms.Management.ViewInfo;
using Categories = SourceCode.Workflow.Common.HostedServers.Categories;
using FormsResources = SourceCode.Workflow.Plugins.Forms.Properties.Resources;

#endregion

namespace SourceCode.Workflow.Plugins.Forms
{
	/// <summary>
	/// Contains the collection of items that are displayed in the Object Browser for a specific Forms environment
	/// </summary>
	public class FormsFormItem : BaseFormsItem
	{
		#region Member Variables

		/// <summary>
		/// View instances keyed by display name; the key gets an area suffix when one view occurs
		/// more than once. Null means not yet populated.
		/// </summary>
		private SortedList<string, ViewInstance> _views;
		/// <summary>
		/// Parameters allowed by the context, keyed by name. Null means not yet populated.
		/// </summary>
		private SortedList<string, FormParameter> _parameters;
		private SourceCode.Forms.Client.Form _clientForm;
		/// <summary>
		/// Null means not yet computed; true or false is the cached result of the control scan.
		/// </summary>
		private bool? _hasInputControls;

		#endregion

		#region Constructors

		public FormsFormItem(ObjectBrowserPlugin plugin, FormsServerField environmentfield, FormsItemContext context,
			int depth, FormsFormInfo currentForm)
			: base(plugin, environmentfield, context, depth)
		{
			this.Text = currentForm.DisplayName;
			this.Image = this.ObjectBrowserPlugin.Images["Form"];
			this.AllowDrag = true;

			this.CurrentForm = currentForm;
			// CurrentForm must be assigned first, because HasItems reaches PopulateFields and
			// ClientForm, and both read CurrentForm.
			this.AllowQuery = this.HasItems;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get the current client object
		/// </summary>
		public FormsFormInfo CurrentForm { get; set; }

		private bool HasItems
		{
			get
			{
				// The first of these reads triggers PopulateFields, which fills both lists at
				// once.
				if (this.Parameters.Count > 0 || this.Views.Count > 0)
				{
					return true;
				}

				// Because && stops at the first false, the form is fetched for the control scan
				// only after the context and path checks pass.
				if (IsAvailableInContext(FormsContextEnum.InputControl | FormsContextEnum.ListingControl)
					&& this.IsInContextPath(FormsResources.ControlsFolderName) && this.HasInputControls == true)
				{
					return true;
				}

				return false;
			}
		}

		private SortedList<string, FormParameter> Parameters
		{
			get
			{
				// PopulateFields rebuilds _views as well, so whichever of Views or Parameters is
				// read first fills the other too.
				if (this._parameters == null)
				{
					this.PopulateFields();
				}
				return this._parameters;
			}
		}

		private SortedList<string, ViewInstance> Views
		{
			get
			{
				if (this._views == null)
				{
					this.PopulateFields();
				}
				return this._views;
			}
		}

		private SourceCode.Forms.Client.Form ClientForm
		{
			get
			{
				if (this._clientForm == null)
				{
					// Fetched once and then reused until RefreshItem sets the field back to null.
					this._clientForm = this.Context.FormsClient.GetForm(this.CurrentForm.Guid);
				}
				return this._clientForm;
			}
		}

		private bool HasInputControls
		{
			get
			{
				if (!_hasInputControls.HasValue)
				{
					// False is stored before the loop, so a form with no matching controls caches
					// false and is not scanned again.
					this._hasInputControls = false;
					foreach (var control in this.ClientForm.Controls)
					{

						// A control of category Input or EditableTable is enough; the scan stops
						// at the first match.
						if (control.Type.Category == ControlTypeCategory.Input || control.Type.Category == ControlTypeCategory.EditableTable)
						{
							this._hasInputControls = true;
							break;
						}
					}
				}

				return _hasInputControls.Value;
			}
		}

		private void PopulateFields()
		{
			this._views = new SortedList<string, ViewInstance>();
			// Maps each view guid to whether that view appears more than once on the form.
			Dictionary<Guid, bool> descriptions = new Dictionary<Guid, bool>();

			// handle views
			if (this.IsAvailableInContext(FormsContextEnum.View))
			{
				// This calls GetForm directly, so it does not fill the _clientForm cache.
				var currentForm = this.Context.FormsClient.GetForm(this.CurrentForm.Guid);

				foreach (ViewInstance viewInstance in currentForm.ViewInstances)
				{
					// First pass marks repeats. A view seen a second time flips from false to
					// true.
					if (descriptions.ContainsKey(viewInstance.View.Guid))
					{
						descriptions[viewInstance.View.Guid] = true;
					}
					else
					{
						descriptions.Add(viewInstance.View.Guid, false);
					}
				}

				foreach (ViewInstance viewInstance in currentForm.ViewInstances)
				{
					// Repeated views get their area name appended. For example, view "Customer" in
					// areas "Top" and "Bottom" becomes "Customer (Top)" and "Customer (Bottom)". A
					// view used once keeps its plain name.
					string displayName = descriptions[viewInstance.View.Guid] ?
						string.Format("{0} ({1})", viewInstance.View.Name, viewInstance.AreaItem.Name) : viewInstance.View.Name;

					if (this.IsInContextPath(displayName))
					{

						// SortedList.Add throws on a repeated key. The list keeps views in
						// display-name order, which sets the child order.
						this._views.Add(displayName, viewInstance);
					}
				}
			}

			// handle parameters
			this._parameters = new SortedList<string, FormParameter>();
			// Parameters come from the management FormInfo held in CurrentForm, so this part makes
			// no server call.
			if (this.IsAvailableInContext(FormsContextEnum.Parameter))
			{
				foreach (FormParameter parameter in this.CurrentForm.Parameters)
				{
					if (this.IsInContextPath(parameter.Name))
					{
						this._parameters.Add(parameter.Name, parameter);
					}
				}
			}
		}

		public override void QueryMenu(QueryMenuEventArgs e)
		{
			// Refresh is the only verb; base.QueryMenu is not called here.
			e.Verbs.Add(
				new ObjectBrowserVerb(FormsResources.MenuItemText_Refresh, RefreshClick)
			);
		}

		protected override void OnLoadItems()
		{
			try
			{
				// Children are added in this order: the control collection first, then views, then
				// parameters.
				if (this.IsAvailableInContext(FormsContextEnum.InputControl) ||
					this.IsAvailableInContext(FormsContextEnum.ListingControl))
				{
					if (this.HasInputControls)
					{
						// Guid.Empty is passed as the instance id for form-level controls;
						// FormsViewItem passes the view instance guid instead.
						var item = new FormsControlCollectionItem(this.ObjectBrowserPlugin, this.FormEnvironmentField, Context,
							_depth + 1, ClientForm.Controls, Guid.Empty);
						this.Items.Add(item);
					}
				}

				foreach (string name in this.Views.Keys)
				{
					// The child's label is the view's DisplayName, not the disambiguated key used
					// for sorting.
					FormsViewItem item = new FormsViewItem(this.ObjectBrowserPlugin, this.FormEnvironmentField, this.Context, _depth + 1, this.Views[name], this.Views[name].View.DisplayName);
					this.Items.Add(item);
				}

				foreach (FormParameter parameter in this.Parameters.Values)
				{
					FormsParametersItem item = new FormsParametersItem(this.ObjectBrowserPlugin, this.FormEnvironmentField, this.Context, _depth + 1, parameter);
					this.Items.Add(item);
				}
			}
			catch (Exception ex)
			{
				// Children added before an exception stay in Items; only the message is shown.
				WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle,
					ModalWindowIconTypes.Error,
					FormsResources.MessageBoxTitle_General,
					ex.Message,
					ModalWindowButtonTypes.Ok);
			}
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// See base class for notes
		/// </summary>
		public override object DragData
		{
			get
			{
				// The walk pushes each node's Text up to, but not including, the root. For root >
				// Env > Cat > Form it pushes Form, Cat, Env.
				ObjectBrowserItem current = this;
				var stack = new Stack<string>();
				while (current.Parent != null)
				{
					stack.Push(current.Text);
					current = current.Parent;
				}
				// The plugin name is pushed last. Stack.ToArray returns items in pop order, so the
				// path reads [plugin name, Env, Cat, Form].
				stack.Push("SourceCode.Workflow.Plugins.Forms.FormsPlugin");

				var item = new Design.Forms.FieldParts.FormPart(
					new Design.ArtifactLibraryFieldPart(FormEnvironmentField),
					CurrentForm.Name, CurrentForm.DisplayName, CurrentForm.Guid, stack.ToArray());

				return item;
			}
		}

		/// <summary>
		/// See base class for notes
		/// </summary>
		public override string DragDataFormat
		{
			get { return ClipBoardFormats.CF_PersistableObjectFormat; }
		}

		#endregion

		#region Dispose, Properties, Helper methods

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion

		#region Properties

		public override string Description
		{
			get { return String.Empty; }
		}

		#endregion

		#region Event Handlers

		private void RefreshClick(object sender, EventArgs e)
		{
			this.RefreshItem();
		}

		#endregion

		#region IRefreshableControl

		protected override void RefreshItem()
		{
			// Every cache is reset so the next access goes back to the server and re-runs
			// PopulateFields and the control scan.
			this._hasInputControls = null;
			this._clientForm = null;
			if (this._views != null)
			{
				this._views.Clear();
				this._views = null;
			}
			if (this._parameters != null)
			{
				this._parameters.Clear();
				this._parameters = null;
			}
			if (this.Items != null)
			{
				// Existing child nodes are dropped so that the reload does not add them a second
				// time.
				this.Items.Clear();
			}

			this.Refresh();
		}

		#endregion
	}
}

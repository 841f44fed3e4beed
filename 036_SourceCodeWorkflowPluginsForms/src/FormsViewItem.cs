/*
 * An Object Browser node for one view instance on a form. Its children are an input-control
 * collection, the view's primary sources, and controls that are bound to their own sources. The
 * client view is taken straight from the view instance rather than fetched. Reading Sources or
 * FormsControlsWithFieldsItems runs PopulateFields, which fills both lists. The constructor reads
 * HasItems, so that population can run while the node is being built. OnLoadItems adds the cached
 * results as children. RefreshItem clears every cache and child before calling Refresh.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;

using SourceCode.Forms.Client;
using ControlTypeCategory = SourceCode.Forms.Client.ControlTypeCategory;
using ViewSourceType = SourceCode.Forms.Client.ViewSourceType;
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
using FormsViewInfo = SourceCode.Forms.Management.ViewInfo;
using Categories = SourceCode.Workflow.Common.HostedServers.Categories;
using FormsResources = SourceCode.Workflow.Plugins.Forms.Properties.Resources;

#endregion

namespace SourceCode.Workflow.Plugins.Forms
{
	/// <summary>
	/// Contains the collection of items that are displayed in the Object Browser for a specific Forms environment
	/// </summary>
	public class FormsViewItem : BaseFormsItem
	{
		#region Member Variables

		private SourceCode.Forms.Client.View _clientView;
		/// <summary>
		/// Child nodes for controls with their own source, keyed by control name. They are built
		/// during population and reused by OnLoadItems.
		/// </summary>
		private SortedList<string, FormsControlsWithFieldsItem> _FormsControlsWithFieldsItem;
		/// <summary>
		/// Primary sources of the view, keyed by source name. Null means not yet populated.
		/// </summary>
		private SortedList<string, Source> _sources;
		/// <summary>
		/// Null means not yet computed; true or false is the cached scan result.
		/// </summary>
		private bool? _hasInputControls;

		#endregion

		#region Constructors

		public FormsViewItem(ObjectBrowserPlugin plugin, FormsServerField environmentfield, FormsItemContext context, int depth, ViewInstance viewInstance, string displayName)
			: base(plugin, environmentfield, context, depth)
		{
			this.Text = displayName;

			this.Image = this.ObjectBrowserPlugin.Images["View"];
			this.AllowDrag = false;

			this.CurrentViewInstance = viewInstance;
			// CurrentViewInstance must be set first, because HasItems reaches ClientView and
			// PopulateFields.
			this.AllowQuery = this.HasItems;
		}

		#endregion

		#region Properties

		/// <summary>
		/// See base class for notes
		/// </summary>
		public override string Description
		{
			get { return String.Empty; }
		}

		/// <summary>
		/// Get the current client object
		/// </summary>
		public ViewInstance CurrentViewInstance { get; set; }

		private SortedList<string, FormsControlsWithFieldsItem> FormsControlsWithFieldsItems
		{
			get
			{
				if (this._FormsControlsWithFieldsItem == null)
				{
					this.PopulateFields();
				}
				return this._FormsControlsWithFieldsItem;
			}
		}

		private SortedList<string, Source> Sources
		{
			get
			{
				if (this._sources == null)
				{
					this.PopulateFields();
				}
				return _sources;
			}
		}

		private bool HasItems
		{
			get
			{
				// In a ViewSource context the node is expandable at once, without looking at
				// sources or controls.
				if (this.IsAvailableInContext(FormsContextEnum.ViewSource))
				{
					return true;
				}
				else if (this.IsAvailableInContext(FormsContextEnum.InputControl) ||
					this.IsAvailableInContext(FormsContextEnum.ListingControl))
				{
					// This applies to input or listing contexts. If the controls-folder path or
					// the control check fails, the code falls through to the counts below.
					if (this.IsInContextPath(FormsResources.ControlsFolderName) && this.HasInputControls == true)
					{
						return true;
					}
				}

				// Reading Sources first populates both lists, so the second count is already
				// filled.
				if (this.Sources.Count > 0 || this.FormsControlsWithFieldsItems.Count > 0)
				{
					return true;
				}

				return false;
			}
		}

		private SourceCode.Forms.Client.View ClientView
		{
			get
			{
				if (this._clientView == null)
				{
					// The view comes from the instance already in memory; no server call is made
					// here.
					this._clientView = this.CurrentViewInstance.View;
				}
				return _clientView;
			}
		}

		private bool HasInputControls
		{
			get
			{
				if (!_hasInputControls.HasValue)
				{
					// False is stored before the loop, so a view without matching controls is not
					// scanned again.
					this._hasInputControls = false;
					foreach (var control in this.ClientView.Controls)
					{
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
			this._sources = new SortedList<string, Source>();
			this._FormsControlsWithFieldsItem = new SortedList<string, FormsControlsWithFieldsItem>();

			// Outside ViewSource and Field contexts both lists stay empty.
			if (this.IsAvailableInContext(FormsContextEnum.ViewSource) || this.IsAvailableInContext(FormsContextEnum.Field))
			{
				foreach (Source source in this.ClientView.Sources)
				{
					// Only sources of type Primary are looked at. Those with IsPrimary set become
					// source nodes. The rest, if their context type is View, are matched to a
					// control whose guid string equals the source's ContextID.
					if (source.SourceType == ViewSourceType.Primary)
					{
						if (source.IsPrimary)
						{
							if (this.IsInContextPath(source.Name))
							{
								// _sources was created at the top of this method, so the Sources
								// getter returns it without running PopulateFields again.
								Sources.Add(source.Name, source);
							}
						}
						else
						{
							if (source.ContextType == ViewSourceContextType.View)
							{
								//Get the Control
								var control = this.ClientView.Controls.FirstOrDefault(c => c.Guid.ToString() == source.ContextID);

								// When no control matches, an error dialog names the ContextID,
								// that source is skipped, and the loop continues.
								if (control == null)
								{
									WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle,
										ModalWindowIconTypes.Error,
										FormsResources.MessageBoxTitle_General,
										string.Format(FormsResources.errorControlNotFound, source.ContextID),
										ModalWindowButtonTypes.Ok);
								}
								else if (this.IsInContextPath(control.Name))
								{
									// The child node is created here and kept in the list, so
									// every later OnLoadItems adds this same instance until
									// RefreshItem discards the list.
									var item = new FormsControlsWithFieldsItem(this.ObjectBrowserPlugin, this.FormEnvironmentField, this.Context, _depth + 1, control, source, this.CurrentViewInstance);
									this._FormsControlsWithFieldsItem.Add(control.Name, item);
								}
							}
						}
					}
				}
			}
		}

		public override void QueryMenu(QueryMenuEventArgs e)
		{
			e.Verbs.Add(
				new ObjectBrowserVerb(FormsResources.MenuItemText_Refresh, RefreshClick)
			);
		}

		protected override void OnLoadItems()
		{
			try
			{
				if (this.IsAvailableInContext(FormsContextEnum.InputControl) ||
					this.IsAvailableInContext(FormsContextEnum.ListingControl))
				{
					if (this.HasInputControls)
					{
						// The view instance guid is passed where FormsFormItem passes Guid.Empty.
						var item = new FormsControlCollectionItem(this.ObjectBrowserPlugin, this.FormEnvironmentField, Context,
							_depth + 1, ClientView.Controls, CurrentViewInstance.Guid);
						this.Items.Add(item);
					}
				}

				// This uses the same context gate as PopulateFields.
				if (this.IsAvailableInContext(FormsContextEnum.ViewSource) || this.IsAvailableInContext(FormsContextEnum.Field))
				{
					foreach (var source in this.Sources.Values)
					{
						// A new FormsObjectItem is built on each load and carries the view
						// instance guid.
						FormsObjectItem item = new FormsObjectItem(this.ObjectBrowserPlugin, base.FormEnvironmentField, base.Context, _depth + 1, source, this.CurrentViewInstance.Guid);
						this.Items.Add(item);
					}

					foreach (var FormsControlsWithFieldsItem in this.FormsControlsWithFieldsItems.Values)
					{
						this.Items.Add(FormsControlsWithFieldsItem);
					}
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

		#region Event Handlers
		private void RefreshClick(object sender, EventArgs e)
		{
			this.RefreshItem();
		}
		#endregion

		#region IRefreshableControl

		protected override void RefreshItem()
		{
			// Clearing _clientView only makes the next access re-read CurrentViewInstance.View.
			this._hasInputControls = null;
			this._clientView = null;
			if (this._sources != null)
			{
				this._sources.Clear();
				this._sources = null;
			}
			if (this._FormsControlsWithFieldsItem != null)
			{
				this._FormsControlsWithFieldsItem.Clear();
				this._FormsControlsWithFieldsItem = null;
			}
			if (this.Items != null)
			{
				// Existing child nodes are dropped before Refresh so that they are not duplicated
				// on reload.
				this.Items.Clear();
			}

			this.Refresh();
		}
		#endregion
	}
}

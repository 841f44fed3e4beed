/*
 * An Object Browser node for one category of a Forms environment. The constructor takes its label
 * from the category metadata, sets the category icons and turns dragging off. It stores the
 * category in the base CurrentCategory before setting AllowQuery from HasItems. The context menu
 * adds a delete verb. Choosing it asks for Yes/No confirmation, deletes the category on the
 * category server under its parent's id, and then reloads the parent node. Any failure along that
 * path is shown in an error dialog instead of being thrown.
 */
#region Using Directives

using System;
using System.ComponentModel;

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
using SourceCode.Categories.Client;
using FormsResources = SourceCode.Workflow.Plugins.Forms.Properties.Resources;

#endregion

namespace SourceCode.Workflow.Plugins.Forms
{
	/// <summary>
	/// Contains the collection of items that are displayed in the Object Browser for a specific Forms environment
	/// </summary>
	public class FormsCategoryItem : FormsCategoryItemBase
	{
		#region Constructors

		public FormsCategoryItem(ObjectBrowserPlugin plugin, FormsServerField environmentfield,
			FormsItemContext context, int depth, Category category)
			: base(plugin, environmentfield, context, depth)
		{
			// The label is the category's metadata display name, not a name passed in by the
			// caller.
			this.Text = category.Metadata.DisplayName;

			this.Image = base.ObjectBrowserPlugin.Images["Category"];
			this.CollapsedImage = base.ObjectBrowserPlugin.CollapsedImages["CategoryCollapsed"];
			this.AllowDrag = false;

			base.CurrentCategory = category;
			this.AllowQuery = this.HasItems;
		}

		#endregion

		public override void QueryMenu(QueryMenuEventArgs e)
		{

			// The delete verb goes into e.Verbs before base.QueryMenu receives the same arguments.
			e.Verbs.Add(
				new ObjectBrowserVerb(FormsResources.MenuItemText_DeleteCategory, DeleteClick)
			);

			base.QueryMenu(e);
		}

		#region Unused Abstract Methods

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

		/// <summary>
		/// See base class for notes
		/// </summary>
		public override string Description
		{
			get { return String.Empty; }
		}

		#endregion

		#region Event Handlers

		private void DeleteClick(object sender, EventArgs e)
		{
			// Routing through the virtual OnCategoryDelete lets a derived item change what delete
			// does without changing the menu wiring.
			OnCategoryDelete();
		}

		#endregion

		#region Category Stuff

		protected virtual void OnCategoryDelete()
		{
			// The confirmation dialog, the server delete and the parent refresh all run inside
			// this try, so an exception from any of them ends in the error dialog below.
			try
			{
				ModalWindowButtonTypes button = WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle,
					ModalWindowIconTypes.Warning,
					FormsResources.MessageBoxTitle_General,
					FormsResources.MessageBox_DeleteCategory,
					ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);

				// Only an explicit Yes goes on; any other button returned leaves everything
				// unchanged.
				if (button == ModalWindowButtonTypes.Yes)
				{
					// A root category, or one without a parent, is never sent to the server, but
					// the parent refresh below still runs.
					if (!this.CurrentCategory.IsRoot && this.CurrentCategory.ParentCategory != null)
					{
						this.Context.CategoryServer.DeleteCategory(base.CurrentCategory, this.CurrentCategory.ParentCategory.Id);
					}

					// Now refresh the parent
					if (this.Parent != null)
					{
						((FormsCategoryItem)this.Parent).RefreshItem();
						// The cast needs the parent to be a FormsCategoryItem; any other parent
						// type throws InvalidCastException, which the catch reports. The parent's
						// RefreshItem runs first, then its Refresh.
						this.Parent.Refresh();
					}
				}
			}
			catch (Exception ex)
			{
				// The error dialog shows only the exception message, with a single Ok button.
				WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle,
					ModalWindowIconTypes.Error,
					FormsResources.MessageBoxTitle_General,
					ex.Message,
					ModalWindowButtonTypes.Ok);
			}
		}
		#endregion
	}
}

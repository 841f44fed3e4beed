#region Using Directives

using System;
using System.ComponentModel;

using SourceCode.Forms.Client;
using View = SourceCode.Forms.Client.View;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.EnvironmentSettings.Client;

using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.Common;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Workflow.Plugins.Forms.Properties;
using SourceCode.Workflow.Common.HostedServers;
using FormsResources = SourceCode.Workflow.Plugins.Forms.Properties.Resources;

#endregion

namespace SourceCode.Workflow.Plugins.Forms
{
	/// <summary>
	/// Contains the collection of items that are displayed in the Object Browser for a specific Forms environment
	/// </summary>
	public class FormsFieldItem : BaseFormsItem
	{
		/// <summary>
		/// Object Browser leaf for one view field. It is never expanded, and dragging it yields a
		/// view field part tied to the view instance it came from.
		/// </summary>
		public FormsFieldItem(ObjectBrowserPlugin plugin, FormsServerField environmentfield, FormsItemContext context, int depth, SourceCode.Forms.Client.Field currentField, Guid instanceID)
			: base(plugin, environmentfield, context, depth)
		{
			this.Text = currentField.Name;

			this.Image = this.ObjectBrowserPlugin.Images["Field"];
			this.AllowDrag = true;
			this.AllowQuery = false;

			// The field and instance ID are set after the display settings, but DragData reads
			// both, so they must be present before any drag begins.
			this.CurrentField = currentField;
			// Keeps fields from two instances of the same view apart when dropped, since the field
			// and view GUIDs alone would be identical.
			this.InstanceID = instanceID;
		}

		#region Properties

		/// <summary>
		/// Get the current client object
		/// </summary>
		public SourceCode.Forms.Client.Field CurrentField { get; private set; }

		public Guid InstanceID { get; private set; }

		/// <summary>
		/// See base class for notes
		/// </summary>
		public override string DragDataFormat
		{
			get { return ClipBoardFormats.CF_PersistableObjectFormat; }
		}

		/// <summary>
		/// See base class
		/// </summary>
		public override object DragData
		{
			get
			{
				// The part names the view that owns the field's source, not this item's parent
				// node, so the source must expose a view.
				View view = this.CurrentField.Source.View;

				// Field name, field GUID, view name, view GUID and instance ID, in that order,
				// identify the dropped field.
				var item = new Design.Forms.FieldParts.ViewFieldPart(
					CurrentField.FieldName, CurrentField.Guid, view.Name, view.Guid, this.InstanceID);
				return item;
			}
		}
		#endregion

		#region Dispose, Helper methods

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
	}
}

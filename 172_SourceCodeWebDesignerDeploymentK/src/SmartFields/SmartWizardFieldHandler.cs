/*
 * Converts a smart wizard field between its designer model and a ValueTypePart holding the field's
 * id, in both directions. Deployment marks each resolvable reference in the id as referenced and
 * records either the id or the title on the shape view item. Load reads that view item back to
 * restore them.
 */
using System;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SmartFormat;

using Framework = SourceCode.WebDesigner.Framework;
using ConfiguredSmartFields = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.Workflow.Design.Filters;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
	public class SmartWizardFieldHandler : HandlerBase
	{
		#region Constructors

		public SmartWizardFieldHandler() : base() { }

		public SmartWizardFieldHandler(Framework.ObjectModel.Core.ComponentController controller) : base(controller) { }

		public SmartWizardFieldHandler(Framework.ObjectModel.Core.ComponentController controller, ShapesView view, ProcessView processView) : base(controller, view, processView) { }
		#endregion

		#region Deployment
		/// <summary>
		/// A modelObject that is not a SmartWizardField becomes null in the cast and is then
		/// rejected by the overload as a null modelItem.
		/// </summary>
		public override T Deploy<T>(object modelObject)
		{
			if (modelObject == null) throw new ArgumentNullException("modelObject");

			return (T)Deploy(this.Controller, modelObject as ConfiguredSmartFields.SmartWizardField);
		}

		public object Deploy(Framework.ObjectModel.Core.ComponentController controller, ConfiguredSmartFields.SmartWizardField modelItem)
		{
			if (controller == null) throw new ArgumentNullException("controller");
			if (modelItem == null) throw new ArgumentNullException("modelItem");

			var fieldPart = new ValueTypePart(modelItem.id);

			String refString = modelItem.id;

			Framework.ObjectModel.Core.Model.ExternalReferenceDefinition externalRef = null;

			String[] splRef = null;

			// The id may list several references separated by semicolons, with empty entries
			// dropped; "a;b" resolves a and then b, marking each one found.
			if (!String.IsNullOrEmpty(refString))
				splRef = refString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

			if (splRef != null)
				foreach (String r in splRef)
				{
					externalRef = controller.ResolveReference<Framework.ObjectModel.Core.Model.ExternalReferenceDefinition>(r);
					if (externalRef != null)
						externalRef.hasReference = true;
				}

			if (this.ShapesView != null)
			{
				var viewItem = this.ShapesView.AddShapeViewItem("SmartWizardField", fieldPart, modelItem.internalId);

				if (viewItem != null)
				{
					viewItem.ShapeSmartFieldData.SmartFieldType = SmartFieldTypes.SmartWizardAction;

					// externalRef holds only the last segment's result, so the id is kept when
					// that last reference resolved and the title is kept otherwise, including when
					// the id was empty.
					if (externalRef != null)
						viewItem.ShapeSmartFieldData.QuickReferenceCollection.Add(new ShapeItemString("id", modelItem.id));
					else
						viewItem.ShapeSmartFieldData.StringCollection.Add(new ShapeItemString("title", modelItem.title));
				}
			}

			return fieldPart;
		}
		#endregion

		#region Load Method
		protected override object Load(PersistableObject persistableObject)
		{
			// Any persisted object other than a ValueTypePart loads as null.
			if (persistableObject is ValueTypePart valueType)
			{
				// Both title and id start from the part's text and are replaced by the view item's
				// stored values where those exist.
				var modelItem = new ConfiguredSmartFields.SmartWizardField()
				{
					title = valueType.Text,
					id = valueType.Text
				};

				var viewItem = this.GetMappedViewItem<ShapeViewItem>();

				if (viewItem != null)
				{
					modelItem.internalId = viewItem.InternalId;
					ShapeItemString id = null;
					if (viewItem.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue("id", out id))
					{
						modelItem.id = id.Value;
					}
					ShapeItemString refString = null;
					if (viewItem.ShapeSmartFieldData.StringCollection.TryGetValue("title", out refString))
					{
						modelItem.title = refString.Value;
					}
				}

				return modelItem;
			}

			return null;
		}
		#endregion        
	}
}

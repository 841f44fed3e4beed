/*
 * Converts between a web-designer ConditionalField and an authoring ConditionalFieldPart. Deploy
 * builds the part from the field's rule and, when a shapes view exists, stores the title, custom
 * title and internal id on a shape view item. Load reverses this: it reads those values back from
 * the view item linked to the persisted object, rebuilds the rule through RuleHandler and fixes
 * the return type. The "title" and "customTitle" keys must stay the same in both directions, or
 * Load silently leaves those fields unset.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
	public class ConditionalFieldHandler : HandlerBase
	{
		public ConditionalFieldHandler()
		{
		}

		public ConditionalFieldHandler(ComponentController controller)
			: base(controller)
		{
		}

		public ConditionalFieldHandler(ComponentController controller, ShapesView view, ProcessView processView)
			: base(controller, view, processView)
		{
		}

		public override T Deploy<T>(object modelObject)
		{
			if (modelObject == null)
			{
				throw new ArgumentNullException("modelObject");
			}

			// Any object that is not a ConditionalField becomes null and is rejected by the
			// overload with an ArgumentNullException for "modelItem". The result is a
			// ConditionalFieldPart, so T must be a type it can be cast to.
			return (T)Deploy(Controller, modelObject as ConditionalField);
		}

		public object Deploy(ComponentController controller, ConditionalField modelItem)
		{
			if (controller == null)
			{
				throw new ArgumentNullException("controller");
			}

			if (modelItem == null)
			{
				throw new ArgumentNullException("modelItem");
			}

			// Create the authoring model
			ConditionalFieldPart conditionalField = CreateAuthoringModel<ConditionalFieldPart>(modelItem.rule);

			// Update the shape
			if (ShapesView != null)
			{
				// The view item is keyed by the model's internal id. The strings added next are
				// what Load later reads back by key.
				ShapeViewItem item = ShapesView.AddShapeViewItem(modelItem.title, conditionalField, modelItem.internalId);
				item.ShapeSmartFieldData.StringCollection.Add(new ShapeItemString("title", modelItem.title));
				item.ShapeSmartFieldData.StringCollection.Add(new ShapeItemString("customTitle", modelItem.customTitle));

				// Load restores the model's internalId from this property.
				item.InternalId = modelItem.internalId;
			}

			return conditionalField;
		}

		protected override object Load(PersistableObject persistableObject)
		{
			if (persistableObject == null)
			{
				throw new ArgumentNullException("persistableObject");
			}

			ConditionalField modelObject = new ConditionalField();
			// Only a ConditionalFieldPart has its title, custom title and internal id restored.
			// For any other object these keep their defaults, while the rule is still loaded
			// below.
			if (persistableObject is ConditionalFieldPart)
			{
				ShapeViewItem shapeViewItem = ShapesView.ItemData.GetViewItem<ShapeViewItem>(persistableObject);

				if (shapeViewItem != null)
				{
					modelObject.internalId = shapeViewItem.InternalId;
					ShapeItemString title = null;

					if (shapeViewItem.ShapeSmartFieldData.StringCollection.TryGetValue("title", out title))
					{
						modelObject.title = title.Value;
					}

					ShapeItemString customTitle = null;

					if (shapeViewItem.ShapeSmartFieldData.StringCollection.TryGetValue("customTitle", out customTitle))
					{
						modelObject.customTitle = customTitle.Value;
					}
				}
			}

			modelObject.rule = new Rules.RuleHandler(Controller, ShapesView, ProcessView).Load<ConfiguredConditionalRule>(persistableObject);
			// The return type is always set to yesNo, whatever was persisted.
			modelObject.returnType = ConfiguredSmartFieldTypes.yesNo;

			return modelObject;
		}
	}
}

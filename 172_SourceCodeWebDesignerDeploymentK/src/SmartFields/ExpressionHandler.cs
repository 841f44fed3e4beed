/*
 * Converts an expression smart field, an ordered list of configured smart fields, into a K2Field
 * whose parts are the authoring forms of those fields, and converts it back. Rich text that is not
 * HTML is handed to RichEditHandler in both directions, and everything else is handled part by
 * part. The expression's flags travel on the shapes view as a ShapeExpressionItem. Load relies on
 * that item to decide whether to try the rich-text route, so a K2Field without it comes back as
 * plain parts with default flags.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    public class ExpressionHandler : HandlerBase
    {
        #region Constructors

        public ExpressionHandler() : base()
        {
        }

        public ExpressionHandler(ComponentController controller)
            : base(controller)
        {
        }

        public ExpressionHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }
        #endregion

        #region IModelDeployable Implementation

        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException(nameof(modelObject));
            }

            // A non-Expression object arrives at the overload as null and throws
            // ArgumentNullException.
            return (T)Deploy(Controller, modelObject as Expression);
        }

        #endregion

        #region Extended Methods

        internal object Deploy(ComponentController controller, Expression modelItem)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }
            else if (modelItem == null)
            {
                throw new ArgumentNullException(nameof(modelItem));
            }

            var k2Field = new K2Field();

            // If the model expression is Rich Text and not HTML, then
            // get the corresponding Authoring model.
            if (modelItem.richText && !modelItem.html)
            {
                // Get the corresponding Authoring model for Rich Text.
                k2Field = new RichEditHandler(Controller, ShapesView, null).Deploy<K2Field>(modelItem.smartFields);
            } 
            else
            {
                // The order of smartFields is kept in Parts, which Load later walks in the same
                // order.
                foreach (var item in modelItem.smartFields)
                {
                    var smartFieldPart = CreateAuthoringModel<K2FieldPart>(item) as K2FieldPart;
                    k2Field.Parts.Add(smartFieldPart);
                }
            }

            // Add the authoring to view data
            if (ShapesView != null)
            {
                // The K2Field is registered under the key "Expression" with the model's
                // internalId. The html flag is not stored with it; Load infers it instead.
                ShapeViewItem viewItem = ShapesView.AddShapeViewItem("Expression", k2Field, modelItem.internalId);
                ShapeExpressionItem shapeExpressionItem = new ShapeExpressionItem
                {
                    IsDynamic = modelItem.isDynamic,
                    IsDecoratedPart = modelItem.isDecoratedPart,
                    IsMultiLine = modelItem.multiLine,
                    IsRichText = modelItem.richText
                };

                viewItem.ShapeExpressionItem = shapeExpressionItem;
            }
            return k2Field;
        }

        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            // Stays null, and is returned as null, when the object is not a K2Field.
            Expression expression = null;
            K2Field k2Field = persistableObject as K2Field;
            if (k2Field != null)
            {
                var viewItem = GetMappedViewItem<ShapeViewItem>();

                bool isRichText = false;
                // With no mapped view item or expression item, rich text is treated as off.
                if (viewItem?.ShapeExpressionItem != null)
                {
                    isRichText = viewItem.ShapeExpressionItem.IsRichText;
                }

                bool isHTML = false;
                if (isRichText)
                {
                    expression = new RichEditHandler(Controller, ShapesView, null).Load<Expression>(k2Field);
                }
                
                // If the data is not loaded from rich text, then do the below.
                if (expression == null)
                {
                    // Example: a view item with IsRichText true whose rich-text load returns null
                    // ends here, giving richText true and html true, the same pair that Deploy
                    // sent down the part-by-part path.
                    expression = new Expression();
                    LoadFieldParts(k2Field, expression);

                    // Rich text that could not be loaded as rich text is HTML.
                    if (isRichText)
                    {
                        isHTML = true;
                    }
                }

                // Flags and internalId are set only when the view data exists; otherwise the
                // expression keeps its defaults, including richText false.
                if (viewItem?.ShapeExpressionItem != null)
                {
                    expression.isDynamic = viewItem.ShapeExpressionItem.IsDynamic;
                    expression.isDecoratedPart = viewItem.ShapeExpressionItem.IsDecoratedPart;
                    expression.multiLine = viewItem.ShapeExpressionItem.IsMultiLine;
                    expression.richText = isRichText;
                    expression.internalId = viewItem.InternalId;
                    expression.html = isHTML;
                }
            }

            return expression;
        }

        /// <summary>
        /// Flattens nested K2Field parts into the single smartFields list, depth first, so nesting
        /// comes back as a flat sequence. A shapes view is required, since ShapesView is used
        /// directly.
        /// </summary>
        internal void LoadFieldParts(K2Field k2Field, Expression modelExpression)
        {
            foreach (K2FieldPart fieldpart in k2Field.Parts)
            {
                ShapeItemBase viewItem = ShapesView.ItemData.GetViewItem(fieldpart);
                ConfiguredSmartField modelSmartFieldItem = null;

                if (fieldpart is K2Field)
                {
                    LoadFieldParts(fieldpart as K2Field, modelExpression);
                }
                else
                {
                    // Custom wizard fields are tried first through SmartWizardFieldHandler; a null
                    // result falls through to the value-type conversion below.
                    if (viewItem is ShapeViewItem && viewItem != null
                        && (viewItem as ShapeViewItem).ShapeSmartFieldData.SmartFieldType == SmartFieldTypes.CustomWizardField)
                    {
                        modelSmartFieldItem = new SmartWizardFieldHandler(Controller, ShapesView, null).Load<global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.SmartWizardField>(fieldpart);
                    }

                    if (modelSmartFieldItem == null)
                    {
                        modelSmartFieldItem = GetConfiguredSmartFieldByValueType(fieldpart);
                    }

                    // Parts that no handler can convert are left out, so the model may hold fewer
                    // fields than the part list.
                    if (modelSmartFieldItem != null)
                    {
                        modelExpression.smartFields.Add(modelSmartFieldItem);
                    }
                }
            }
        }

        /// <summary>
        /// The part's .NET value type picks the configured kind. Every kind except dateTime, and a
        /// dateTime part whose own load gives null, goes to the generic model creation with this
        /// handler's views.
        /// </summary>
        internal ConfiguredSmartField GetConfiguredSmartFieldByValueType(K2FieldPart fieldpart)
        {
            if (fieldpart == null)
            {
                throw new ArgumentNullException(nameof(fieldpart));
            }

            ConfiguredSmartFieldTypes modelConfiguredType = global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.ConfiguredSmartFieldTypesConverter.FromDotNetType(fieldpart.ValueType);

            // Special handling for DateTime.
            if (modelConfiguredType == ConfiguredSmartFieldTypes.dateTime)
            {
                // This DateTimeHandler is built without a controller or views.
                var dateTimeField = new DateTimeHandler().Load<ConfiguredSmartField>(fieldpart);
                if (dateTimeField != null)
                {
                    return dateTimeField;
                }
            }

            return CreateModelObject<ConfiguredSmartField>(fieldpart, ShapesView, ProcessView);
        }
        #endregion
    }
}

/*
 * Turns a formula smart field from the designer model into an ExpressionFieldPart whose value type
 * is decimal, and can rebuild the formula field from such a part. The generic Deploy passes the
 * handler's own Controller on to the typed Deploy, which checks its arguments and builds the part.
 * When a ShapesView is present, it also records the part against the field's internalId. Load
 * reverses this: it reads the title and expression back and uses the recorded view item to restore
 * the internalId.
 */
using System;
using SourceCode.WebDesigner.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.Expressions.Design;
using k2FunctionsDesign = SourceCode.Workflow.Functions.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using Expression = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    public class FormulaFieldHandler : HandlerBase
    {
        public FormulaFieldHandler()
        {
        }
        public FormulaFieldHandler(ComponentController controller)
            : base(controller)
        { }

        public FormulaFieldHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {

        }
        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException(nameof(modelObject));
            }
            // A model object that is not a FormulaField becomes null through the as cast, so the
            // typed overload throws ArgumentNullException for modelItem.
            return (T)Deploy((Controller), (modelObject as FormulaField));
        }
        ///<summary>
        /// Deploy a <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.FormulaField"/> into the K2 Infrastructure
        /// </summary>
        /// <param name="controller">ComponentController</param>
        /// <param name="modelItem">FormulaField</param>
        /// <returns>ExpressionFieldPart</returns>
        public object Deploy(ComponentController controller, FormulaField modelItem)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }
            if (modelItem == null)
            {
                throw new ArgumentNullException(nameof(modelItem));
            }
            ExpressionFieldPart expressionPart = this.CreateExpressionFieldPart(modelItem);
            if (this.ShapesView != null)
            {
                // The part is registered with the model's internalId so that Load can later look
                // up the same view item and restore that id.
                this.ShapesView.AddShapeViewItem("ExpressionFieldPart", (PersistableObject)expressionPart, modelItem.internalId);
            }
            return expressionPart;
        }
        internal ExpressionFieldPart CreateExpressionFieldPart(FormulaField formulaField)
        {
            ExpressionFieldPart expressionPart = new ExpressionFieldPart();
            // An empty formula is given a single text field holding "0" before conversion. This
            // changes the caller's model object, which keeps the extra field afterwards.
            if (formulaField.value.smartFields.Count == 0)
                formulaField.value.smartFields.Add(new TextField { text = "0" });
            // The formula's value expression is converted through HandlerBase into a K2Field,
            // which becomes the part's expression.
            expressionPart.Expression = CreateAuthoringModel<K2Field>(formulaField.value);

            expressionPart.WizardDefinition = new SourceCode.Workflow.Expressions.Wizard.ExpressionFieldPartDefinition();
            expressionPart.ValueType = typeof(decimal);
            expressionPart.CustomName = formulaField.title;
            return expressionPart;
        }

        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject == null)
                throw new ArgumentNullException("persistableObject");
            var wrappedField = new FormulaField();
            // Anything other than an ExpressionFieldPart still yields a new FormulaField, with no
            // title, value or id set.
            var expressionPart = persistableObject as ExpressionFieldPart;
            if (expressionPart != null)
            {
                // The id is restored only if a ShapeViewItem was recorded for this part; otherwise
                // internalId keeps its default.
                var itemData = ShapesView.ItemData.GetViewItem< ShapeViewItem>(persistableObject);
                if (itemData != null)
                    wrappedField.internalId = itemData.InternalId;

                wrappedField.title = expressionPart.CustomName;
                wrappedField.value = CreateModelObject<Expression>(expressionPart.Expression, ShapesView, ProcessView);
            }
            return wrappedField;
        }
    }
}

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using System;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    /// <summary>
    /// Html Field Handler
    /// </summary>
    public class HtmlFieldHandler : HandlerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlFieldHandler"/> class
        /// </summary>
        public HtmlFieldHandler()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlFieldHandler"/> class
        /// </summary>
        /// <param name="controller">The controller</param>
        public HtmlFieldHandler(ComponentController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlFieldHandler"/> class
        /// </summary>
        /// <param name="controller">The controller</param>
        /// <param name="view">The view</param>
        /// <param name="processView">The process view</param>
        public HtmlFieldHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }

        /// <inheritdoc/>
        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException(nameof(modelObject));
            }

            // A model object of another type arrives as null and is rejected by the null check in
            // Deploy.
            return (T)this.Deploy(this.Controller, modelObject as HtmlElementField);
        }

        /// <summary>
        /// Deploy the component controller
        /// </summary>
        /// <param name="controller">Html field controller</param>
        /// <param name="modelItem">Html Field Controller</param>
        /// <returns>Value type part</returns>
        public object Deploy(ComponentController controller, HtmlElementField modelItem)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            if (modelItem == null)
            {
                throw new ArgumentNullException(nameof(modelItem));
            }

            // The model text becomes the literal value of the part; the return type decides the
            // .NET value type it is read as.
            ValueTypePart valueType = new ValueTypePart(modelItem.text);
            valueType.ValueType = ConfiguredSmartFieldTypesConverter.ToDotNetType(modelItem.returnType);
            return valueType;
        }

        /// <inheritdoc/>
        protected override object Load(PersistableObject persistableObject)
        {
            // Always null, so HTML fields are never rebuilt from stored parts and another handler
            // or the caller must deal with such parts.
            return null;
        }
    }
}

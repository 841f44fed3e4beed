/*
 * A HandlerBase deployment handler whose constructors only forward their arguments to the base
 * class, and whose Deploy override returns the default value of the requested type without
 * touching the model object.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.Framework;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using shapes = SourceCode.Workflow.Design.Shapes;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities
{
    public class DueDateHandler : HandlerBase
    {
        /// <summary>
        /// Implicitly runs the base class's parameterless constructor.
        /// </summary>
        public DueDateHandler()
        {
        }

        /// <summary>
        /// Hands the controller to the base class.
        /// </summary>
        public DueDateHandler(ComponentController controller) : base(controller)
        {
        }

        /// <summary>
        /// Hands the controller and both views to the base class.
        /// </summary>
        public DueDateHandler(ComponentController controller, ShapesView shapesView, ProcessView processView) : base(controller, shapesView, processView)
        {
        }

        /// <summary>
        /// Deploys the specified model object.
        /// </summary>
        /// <typeparam name="T">The model type.</typeparam>
        /// <param name="modelObject">The model object.</param>
        /// <returns></returns>
        public override T Deploy<T>(object modelObject)
        {
            // Gives null for reference types and zero for numeric types, whatever modelObject is.
            return default(T);
        }
    }
}

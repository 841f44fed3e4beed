/*
 * Converts between an end activity model item and an authoring activity, in both directions.
 * Deploy checks its arguments, builds a default authoring activity through DefaultActivityHandler,
 * then sets its preceding rule from the end configuration. Load goes the other way and derives
 * endConfig from whether the authoring activity has a preceding rule. HandlesType claims an object
 * only when it is an Activity whose preceding rule is a TerminatePrecedingRule.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities.EndActivity
{
    using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.EndActivity;

    public class EndActivityHandler : HandlerBase
    {
        /// <summary>
        /// Literal text stored as the termination reason of the terminate rule built below.
        /// </summary>
        private const string Terminate = "Terminate";

        public EndActivityHandler()
        {
        }

        public EndActivityHandler(ComponentController controller) : base(controller)
        {
        }

        public EndActivityHandler(ComponentController controller, ShapesView shapesView, ProcessView processView) : base(controller, shapesView, processView)
        {
        }

        /// <summary>
        ///     Deploy the model item.
        /// </summary>
        /// <param name="modelObject">Model object.</param>
        public override T Deploy<T>(object modelObject)
        {
            // The "as" cast turns any object that is not an EndActivity into null, so the inner
            // Deploy throws ArgumentNullException for it. The final cast to T throws if T is not
            // compatible with the authoring activity.
            return (T)Deploy(Controller, modelObject as EndActivity);
        }

        /// <summary>
        ///     Check if handler result type (defined in package) can handle K2 object type (from model item)
        /// </summary>
        /// <param name="mappedViewItem">
        ///     <see cref="ShapeViewItem" />
        /// </param>
        /// <param name="persistableObject">
        ///     <see cref="PersistableObject" />
        /// </param>
        /// <returns></returns>
        public static bool HandlesType(ShapeViewItem mappedViewItem, PersistableObject persistableObject)
        {
            // Only activities that have a terminate preceding rule are claimed. An end path with no rule is
            // handled elsewhere.
            return (persistableObject as Activity)?.PrecedingRule is TerminatePrecedingRule;
        }

        internal object Deploy(ComponentController controller, EndActivity modelItem)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");

            if (modelItem == null)
                throw new ArgumentNullException("modelItem");

            // The process view is passed as null; only the controller and this handler's
            // ShapesView reach the default handler.
            var handler = new DefaultActivityHandler(controller, ShapesView, null);
            var authoringItem = handler.CreateDefaultActivity(modelItem);

            // When the configuration is missing or of another type, the preceding rule is left as
            // CreateDefaultActivity returned it.
            var endActivityConfiguration = modelItem.configuration as EndActivityConfiguration;
            if (endActivityConfiguration != null)
            {
                authoringItem.PrecedingRule = BuildTerminatePreceedingRule(endActivityConfiguration);
            }

            return authoringItem;
        }

        /// <summary>
        ///     Create the terminate rule.
        /// </summary>
        /// <param name="modelConfiguration">Model configuration.</param>
        internal PrecedingRule BuildTerminatePreceedingRule(EndActivityConfiguration modelConfiguration)
        {
            if (modelConfiguration == null)
                throw new ArgumentNullException("modelConfiguration");

            PrecedingRule returnVal = null;
            switch (modelConfiguration.endConfig)
            {
                case EndConfig.terminate:
                    returnVal = new TerminatePrecedingRule
                    {
                        TerminationReason = new K2Field(new[]
                        {
                            new ValueTypePart(Terminate)
                        })
                    };
                    break;
            }

            return returnVal;
        }

        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject == null)
                throw new ArgumentNullException("persistableObject");

            var authoringActivity = persistableObject as Activity;
            if (authoringActivity != null)
            {
                var activity = new EndActivity();
                var configuration = new EndActivityConfiguration();
                activity.configuration = configuration;
                // Any non-null preceding rule loads as terminate, not only a
                // TerminatePrecedingRule; no rule loads as end.
                configuration.endConfig = authoringActivity.PrecedingRule == null ? EndConfig.end : EndConfig.terminate;
                return activity;
            }

            // An object that is not an Activity loads as null.
            return null;
        }
    }
}

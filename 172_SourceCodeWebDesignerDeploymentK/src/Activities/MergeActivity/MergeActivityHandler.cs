/*
 * Converts a merge activity between the web designer model and the workflow authoring Activity, in
 * both directions. Deploy builds the Activity through DefaultActivityHandler and attaches a
 * ConditionalMergePrecedingRule. It then records a shape view item that carries the split step
 * reference and the chosen rule option, wires the rule to the split Activity found through a
 * session lookup, and copies the path expiration flag. Load reverses this by reading the preceding
 * rule and the mapped view item back into a new model object and configuration. The preceding rule
 * must be assigned before the view item is added, and the split step's id must already be in the
 * session lookup when Deploy runs.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using MergeActivityObject = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.MergeActivity.MergeActivity;
using MergeActivityConfigurationObject = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.MergeActivity.MergeActivityConfiguration;
using SourceCode.WebDesigner.Deployment.K2Process.Rules;
using SplitActivityObject = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.SplitActivity.SplitActivity;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities.MergeActivity
{
    /// <summary>
    /// Deployment and load handler for merge steps, built on HandlerBase, whose Controller,
    /// ShapesView and ProcessView it uses throughout.
    /// </summary>
    public class MergeActivityHandler : HandlerBase
    {
        #region Constructors/Destructors
        public MergeActivityHandler()
        :base()
        {        
        }

        public MergeActivityHandler(ComponentController controller)
        :base(controller)
        {
        }

        public MergeActivityHandler(ComponentController controller, ShapesView shapesView, ProcessView processView)
        :base(controller, shapesView, processView)
        {
        }
        #endregion

        #region Deployment

        /// <summary>
        /// A model object that is not a MergeActivityObject becomes null through the as cast, so
        /// the typed overload throws ArgumentNullException. The returned Activity is then cast to
        /// T, so T must accept an Activity.
        /// </summary>
        public override T Deploy<T>(object modelObject)
        {
            return (T) Deploy(Controller, modelObject as MergeActivityObject);
        }

        /// <summary>
        /// Creates the merge Activity, then resolves the split, attaches and configures the rule,
        /// and returns the Activity as an object.
        /// </summary>
        public object Deploy(ComponentController componentController, MergeActivityObject modelMergeActivity)
        {
            if (componentController == null) { throw new ArgumentNullException("componentController"); }
            if (modelMergeActivity == null) { throw new ArgumentNullException("modelMergeActivity"); }

            // Only a MergeActivityConfigurationObject is accepted; any other or missing
            // configuration raises an exception naming the step title.
            MergeActivityConfigurationObject modelMergeActivityConfiguration = modelMergeActivity.configuration as MergeActivityConfigurationObject;
            if (modelMergeActivityConfiguration == null)
            {
                throw new Exception(string.Format(Properties.Resource.ex_MergeRule_Deployment_Invalid_configuration, modelMergeActivity.title));
            }

            // The generic activity handler builds the base Activity; no process view is passed to
            // it.
            DefaultActivityHandler activityHandler =
                new DefaultActivityHandler(componentController, ShapesView, null);

            var mergeActivity = activityHandler.Deploy<Activity>(modelMergeActivity);
            // Throws InvalidOperationException when no split step reference is set, and returns
            // null when the reference resolves to no split model object.
            Activity splitActivity = GetSplitActivityFromMerge(modelMergeActivity, modelMergeActivityConfiguration);
            var mergeRule = new ConditionalMergePrecedingRule();

            //Need to set the preceding rule before adding the shape view so that the rule pin can be accessed
            mergeActivity.PrecedingRule = mergeRule;

            // The view item is added after the rule is set and before the rule is configured, so
            // it exists while the custom or default rule logic runs.
            AddShapeViewItem(mergeActivity, modelMergeActivity.internalId, modelMergeActivityConfiguration);

            // Without a resolved split, the rule keeps no SplitActivity and gets no custom or
            // default logic, but its expiration option is still set below.
            if (splitActivity != null)
            {
                ConfigurePrecedingRule(mergeRule, mergeActivity, splitActivity, modelMergeActivityConfiguration);
            }

            SetPrecedingRuleExpirationOption(mergeRule, modelMergeActivityConfiguration);

            return mergeActivity;
        }


        /// <summary>
        /// Registers the merge Activity in the shapes view under the model's internal id. The rule
        /// option is picked by precedence: Custom, then NoLogic, then AllPaths, then FirstPath. For
        /// example, if checkCustom and checkWaitForAll are both true, the option is Custom. If no
        /// flag is true, RuleOption keeps the default of ShapeMergeActivityItem.
        /// </summary>
        internal void AddShapeViewItem(Activity merge, int modelInternalId, MergeActivityConfigurationObject mergeConfig)
        {
            var mergeActivityItem = new ShapeMergeActivityItem();

            ShapeViewItem viewItem = ShapesView.AddShapeViewItem("MergeActivityItem", merge, modelInternalId);
            // Stored under the same key that LoadSplitStepReference reads, so the split step link
            // survives a deploy and load round trip.
            viewItem.QuickReferenceCollection.Add(new ShapeItemString("selectedSplitStepReference", mergeConfig.selectedSplitStepReference));

            if (mergeConfig.checkCustom)
            {
                mergeActivityItem.RuleOption = MergeRuleOption.Custom;
            }
            else if (mergeConfig.checkNoLogic)
            {
                mergeActivityItem.RuleOption = MergeRuleOption.NoLogic;
            }
            else if (mergeConfig.checkWaitForAll)
            {
                mergeActivityItem.RuleOption = MergeRuleOption.AllPaths;
            }
            else if (mergeConfig.checkWaitForFirst)
            {
                mergeActivityItem.RuleOption = MergeRuleOption.FirstPath;
            }
            viewItem.ShapeActivityItem = mergeActivityItem;
        }

        /// <summary>
        /// Assigns the split first so the rule handlers can use it. A custom merge goes through a
        /// CustomRuleHandler bound to this handler's Controller and ShapesView; every other option
        /// goes to the static default rule setup.
        /// </summary>
        private void ConfigurePrecedingRule(ConditionalMergePrecedingRule rule, Activity merge, Activity split, MergeActivityConfigurationObject mergeConfig)
        {
            rule.SplitActivity = split;
            if (mergeConfig.checkCustom)
            {
                CustomRuleHandler ruleDeployer = new CustomRuleHandler(Controller, ShapesView, null);
                ruleDeployer.SetCustomMergePreceedingRule(rule, merge, mergeConfig);
            }
            else
            {
                DefaultRuleHandler.SetDefaultMergePreceedingRule(rule, merge, split, mergeConfig);
            }
        }

        /// <summary>
        /// Copies only the expireActivePath flag onto the rule; both arguments are required.
        /// </summary>
        internal void SetPrecedingRuleExpirationOption(ConditionalMergePrecedingRule rule, MergeActivityConfigurationObject configuration)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            rule.ExpireActivePaths = configuration.expireActivePath;
        }

        /// <summary>
        /// Looks up the split step's model object by its reference string, then maps its internalId
        /// to the Activity that has already been deployed for it.
        /// </summary>
        private Activity GetSplitActivityFromMerge(MergeActivityObject modelMergeActivity, MergeActivityConfigurationObject modelMergeActivityConfiguration)
        {
            if (modelMergeActivity == null)
            {
                throw new ArgumentNullException("modelMergeActivity");
            }
            if (modelMergeActivityConfiguration == null)
            {
                throw new ArgumentNullException("modelMergeActivityConfiguration");
            }
            if (string.IsNullOrWhiteSpace(modelMergeActivityConfiguration.selectedSplitStepReference))
            {
                throw new InvalidOperationException(Resources.MergeActivity_Splitstep_Not_Linked);
            }

            SplitActivityObject modelSplitActivity = Controller.ResolveReference<SplitActivityObject>(modelMergeActivityConfiguration.selectedSplitStepReference);
            Activity splitActivity = null;
            if (modelSplitActivity != null)
            {
                // The session dictionary is keyed by model internalId; if the split's id is
                // missing, the indexer throws KeyNotFoundException.
                var activityLookup = Controller.SessionVariable<Dictionary<int, Activity>>(Processes.DefaultProcessHandler.ActivityIdLookupSessionVarName);
                splitActivity = activityLookup[modelSplitActivity.internalId];
            }
            return splitActivity;
        }

        #endregion

        #region Load

        /// <summary>
        /// Rebuilds a model merge step from a deployed Activity. It requires a
        /// ConditionalMergePrecedingRule and a mapped view item holding a ShapeMergeActivityItem,
        /// and throws a descriptive exception for each one that is missing.
        /// </summary>
        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException("persistableObject");
            }

            Activity mergeActivity = persistableObject as Activity;
            if (mergeActivity == null)
            {
                throw new Exception(Properties.Resource.ex_MergeRule_Load_Invalid_Activity);
            }

            ConditionalMergePrecedingRule precedingRule = mergeActivity.PrecedingRule as ConditionalMergePrecedingRule;
            if (precedingRule == null)
            {
                throw new Exception(string.Format(Properties.Resource.ex_MergeRule_Load_Invalid_PrecedingRule, mergeActivity.DisplayName));
            }

            // Reads the view item mapped to the object being loaded; this is the same item that
            // AddShapeViewItem created during deployment.
            ShapeViewItem viewItem = GetMappedViewItem<ShapeViewItem>();
            if (viewItem == null)
            {
                throw new Exception(string.Format(Properties.Resource.ex_MergeRule_Load_No_Mapped_view_Item, mergeActivity.DisplayName));
            }

            ShapeMergeActivityItem mergeViewItem = viewItem.ShapeActivityItem as ShapeMergeActivityItem;
            if (mergeViewItem == null)
            {
                throw new Exception(string.Format(Properties.Resource.ex_MergeRule_Load_Invalid_ShapeActivityItem, mergeActivity.DisplayName));
            }
            // The internal id comes from the view item, so a reloaded step keeps the id it was
            // registered under.
            MergeActivityObject modelMergeActivity = new MergeActivityObject();
            MergeActivityConfigurationObject modelMergeActivityConfiguration = new MergeActivityConfigurationObject();
            modelMergeActivity.internalId = viewItem.InternalId;
                
            // Both helpers fill the new configuration, so at most one rule option flag ends up
            // true.
            LoadSplitStepReference(viewItem, modelMergeActivityConfiguration);
            LoadMergeRuleOption(mergeViewItem.RuleOption, modelMergeActivityConfiguration);

            // The outcome rule is rebuilt from the preceding rule only for custom merges; the
            // other options are fully described by their flag.
            if (mergeViewItem.RuleOption == MergeRuleOption.Custom)
            {
                modelMergeActivityConfiguration.outcomeRule = CreateModelObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ConfiguredRule>(precedingRule, ShapesView, ProcessView);
            }

            modelMergeActivityConfiguration.expireActivePath = precedingRule.ExpireActivePaths;

            //Assign the configuration to the activity
            modelMergeActivity.configuration = modelMergeActivityConfiguration;

            //Clear the outcomes that were added by default
            mergeActivity.Outcomes.Clear();

            return modelMergeActivity;
        }

        /// <summary>
        /// When the key is absent, the configuration's reference is left unchanged and no error is
        /// raised.
        /// </summary>
        internal void LoadSplitStepReference(ShapeViewItem mappedViewItem, MergeActivityConfigurationObject configuration)
        {
            if (mappedViewItem == null)
            {
                throw new ArgumentNullException("mappedViewItem");
            }
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            ShapeItemString referenceItem = null;
            if (mappedViewItem.QuickReferenceCollection.TryGetValue("selectedSplitStepReference", out referenceItem))
            {
                configuration.selectedSplitStepReference = referenceItem.Value;
            }
            
        }

        /// <summary>
        /// Reverses the option mapping in AddShapeViewItem by setting exactly one matching flag to
        /// true. An option outside these four cases sets no flag, and flags are never cleared here.
        /// </summary>
        internal void LoadMergeRuleOption(MergeRuleOption ruleOption, MergeActivityConfigurationObject configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            switch (ruleOption)
            {
                case MergeRuleOption.NoLogic:
                    configuration.checkNoLogic = true;
                    break;
                case MergeRuleOption.AllPaths:
                    configuration.checkWaitForAll = true;
                    break;
                case MergeRuleOption.FirstPath:
                    configuration.checkWaitForFirst = true;
                    break;
                case MergeRuleOption.Custom:
                    configuration.checkCustom = true;
                    break;
            }
        }

        /// <summary>
        /// Decides by the view item alone and ignores persistableObject; a null view item gives
        /// false.
        /// </summary>
        internal static bool HandlesType(ShapeViewItem mappedViewItem, PersistableObject persistableObject)
        {
            return mappedViewItem?.ShapeActivityItem is ShapeMergeActivityItem;
        }
        #endregion
    }
}

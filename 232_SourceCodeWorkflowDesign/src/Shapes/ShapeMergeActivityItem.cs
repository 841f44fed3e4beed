/*
 * Extends an activity item with a merge rule option and a merge rule item, and persists both after
 * the base data. The constructor creates an empty rule item. OnLoad replaces either value only
 * when the saved content has it, so content without them keeps the defaults.
 */
using SourceCode.Framework.Collections;
using SourceCode.Framework;

using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Shapes
{
    public class ShapeMergeActivityItem : ShapeActivityItem
    {
        public MergeRuleOption RuleOption { get; set; }
        public ShapeMergeRuleItem MergeRuleItem { get; set; }

        #region Constructors

        public ShapeMergeActivityItem() : base()
        {
            MergeRuleItem = new ShapeMergeRuleItem();
        }

        #endregion

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Both values are written unconditionally, unlike the load side, which checks for each
            // one first.
            content.SetProperty("RuleOption", RuleOption);
            content.SetProperty("MergeRuleItem", MergeRuleItem);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("RuleOption"))
            {
                RuleOption = (MergeRuleOption)content.GetPropertyAsEnum("RuleOption", typeof(MergeRuleOption));
            }
            if (content.HasProperty("MergeRuleItem"))
            {
                MergeRuleItem = (ShapeMergeRuleItem)content.GetPropertyAsPersistableObject("MergeRuleItem");
            }
        }
    }
}

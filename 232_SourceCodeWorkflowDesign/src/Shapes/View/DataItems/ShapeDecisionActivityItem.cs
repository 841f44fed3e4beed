namespace SourceCode.Workflow.Design.Shapes.View.DataItems
{
    using System.Data;
    using SourceCode.Framework.Design;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;

    /// <summary>
    /// Represents a specific type of activity, associated with decisions, stored in the ShapeGraphicActivity.  
    /// It corresponds to the Decision and Decision Outcome (Rule and OutcomeRule) activities.
    /// </summary>
    public class ShapeDecisionActivityItem : ShapeActivityItem
    {
        /// <summary>
        /// The decision evaluation rules for this specific Decision Shape.
        /// </summary>
        public DecisionRuleOption DecisionRuleOption { get; set; }

        /// <summary>
        /// The checked state of 'Outcome' checkbox of Decision Outcome shape.
        /// </summary>
        public bool IsDecisionOutcomeCheckBoxChecked { get; set; }

        /// <summary>
        /// Method to save the object to the serialization information.
        /// </summary>
        /// <param name="content">Serialization information to save</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // The rule option is always saved. The outcome checkbox is saved only when it is
            // checked, so a missing value loads as false.
            content.SetProperty("DecisionRuleOption", this.DecisionRuleOption);

            if (this.IsDecisionOutcomeCheckBoxChecked)
                content.SetProperty("IsDecisionOutcomeCheckBoxChecked", this.IsDecisionOutcomeCheckBoxChecked);
        }

        /// <summary>
        /// Method to load the object from the serialization information.
        /// </summary>
        /// <param name="content">Serialization information to load</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // If the content has no rule option, the enum keeps its default value.
            if (content.HasProperty("DecisionRuleOption"))
                this.DecisionRuleOption = (DecisionRuleOption)content.GetPropertyAsEnum("DecisionRuleOption", typeof(DecisionRuleOption));

            if (content.HasProperty("IsDecisionOutcomeCheckBoxChecked"))
                this.IsDecisionOutcomeCheckBoxChecked = content.GetPropertyAsBoolean("IsDecisionOutcomeCheckBoxChecked");
        }
    }
}

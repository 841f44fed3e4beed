/*
 * A rule item that stores a voting rule template, an expression type, a logical operator, a left
 * operand type and whether to wait for responses. ShapeClientEventItem holds one of these and
 * passes it to SetProperty, then reads it back with GetPropertyAsPersistableObject. All five
 * values are written on every save, and OnLoad reads each only when its key exists.
 */
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;



namespace SourceCode.Workflow.Design
{
    public class ShapeVotingRuleItem : ShapeRuleItem
    {

        public VotingRuleTemplateType VotingRuleTemplateType { get; set; }


        public VotingExpressionType VotingExpressionType { get; set; }


        public LogicalOperatorType LogicalOperatorType { get; set; }


        public LeftOperandType LeftOperandType { get; set; }


        public bool WaitForResponses { get; set; }

       
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Defaults are written too, so a loaded rule gets explicit values rather than relying
            // on constructor defaults.
            content.SetProperty("WaitForResponses", WaitForResponses);
            content.SetProperty("VotingRuleTemplateType", VotingRuleTemplateType);
            content.SetProperty("VotingExpressionType", VotingExpressionType);
            content.SetProperty("LogicalOperatorType", LogicalOperatorType);
            content.SetProperty("LeftOperandType", LeftOperandType);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // A missing key leaves the field unchanged, which for a new rule means its default
            // value.
            if (content.HasProperty("WaitForResponses"))
            {
                WaitForResponses = content.GetPropertyAsBoolean("WaitForResponses");
            }
            if (content.HasProperty("VotingRuleTemplateType"))
            {
                VotingRuleTemplateType = (VotingRuleTemplateType)content.GetPropertyAsEnum("VotingRuleTemplateType", typeof(VotingRuleTemplateType));
            }
            if (content.HasProperty("VotingExpressionType"))
            {
                VotingExpressionType = (VotingExpressionType)content.GetPropertyAsEnum("VotingExpressionType", typeof(VotingExpressionType));
            }
            if (content.HasProperty("LogicalOperatorType"))
            {
                LogicalOperatorType = (LogicalOperatorType)content.GetPropertyAsEnum("LogicalOperatorType", typeof(LogicalOperatorType));
            }
            if (content.HasProperty("LeftOperandType"))
            {
                LeftOperandType = (LeftOperandType)content.GetPropertyAsEnum("LeftOperandType", typeof(LeftOperandType));
            }
        }
    }
}

using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SimpleRules
{
    internal static class SimpleRuleFactory
    {
        /// <summary>
        /// Gives the runtime a constant "true" part for a null or empty rule, otherwise a part that
        /// wraps the rule.
        /// </summary>
        public static K2FieldPart CreateSimpleRuleFieldPart(SimpleRule rule)
        {
            K2FieldPart part = null;
            
            //If there are no expressions defined, there is no point in evaluating this rule so it
            //will automatically return true.
            if (rule == null || rule.Expressions.Count == 0)
            {
                part = new ValueTypePart("true");
            }
            else
            {   
                part = new SimpleRuleFieldPart(rule);
            }

            return part;
        }

        public static K2Field CreateSimpleRuleField(SimpleRule rule)
        {
            // The field always has a single boolean value, never a list.
            return new K2Field(CreateSimpleRuleFieldPart(rule)) {ValueType = typeof (bool), IsList = false};
        }
    }
}

/*
 * Converts one authored eventing condition into XML on a given condition node. The method builds a
 * rule context from the logical expression and the condition, annotates the node when validation
 * reports a warning, then writes the context's rule condition name as a Name attribute. It then
 * hands the node and context to the builder that matches that name. Several names share one
 * builder, and some builders take a boolean that separates view-parameter variants from
 * form-parameter variants. When the context yields no name, the node is marked with
 * TransformFailed instead, and no builder runs.
 */
using System;
using System.Xml;

namespace SourceCode.Forms.Utilities
{
  using F = SourceCode.Forms.Authoring.Filters;

  /// <summary>
  /// Rule utility methods.
  /// </summary>
  public partial class RuleHelper : IDisposable
  {
    /// <summary>
    /// Fills conditionNode in place and returns nothing. CreateAttribute is called through
    /// conditionNode.OwnerDocument, which is null when conditionNode is itself an XmlDocument, so
    /// callers are expected to pass an element that belongs to a document.
    /// </summary>
    private void BuildRuleCondition(F.LogicalExpression lp, System.Xml.XmlNode conditionNode, SourceCode.Forms.Authoring.Eventing.Condition condition)
    {
      // The context is built first because both the warning annotation and the choice of builder
      // read from it.
      Context ruleCtx = BuildContext(lp, condition);

      // This is a bitwise flag test, so it passes whenever the Warning bit is set, even if other
      // status bits are also present. A status equal only to Warning passes, and a status without
      // that bit skips annotation.
      if ((condition.Validation.Status & SourceCode.Framework.ValidationStatus.Warning) == SourceCode.Framework.ValidationStatus.Warning)
      {
        AnnotateNodeAndRule(conditionNode, ruleCtx, condition.Validation);
      }

      // A null or empty name means the context could not classify the condition, and control goes
      // to the else branch.
      if (!string.IsNullOrEmpty(ruleCtx.RuleConditionName))
      {
        // XmlAttributeCollection.Append replaces any existing attribute with the same name, so the
        // node ends up with exactly one Name attribute, which the indexer then sets.
        conditionNode.Attributes.Append(conditionNode.OwnerDocument.CreateAttribute("Name"));
        conditionNode.Attributes["Name"].Value = ruleCtx.RuleConditionName;

        // Names not listed here match no case. For those, the node keeps only the Name attribute,
        // and TransformFailed is not written.
        switch (ruleCtx.RuleConditionName)
        {
          // The server and client advanced variants share one builder. It is the only builder that
          // also receives the logical expression and the original condition, not just the node and
          // context.
          case "ServerAdvancedCondition":
          case "AdvancedCondition":
            BuildAdvancedCondition(lp, conditionNode, condition, ruleCtx);
            // Every case returns straight after its builder, so nothing after the switch runs for
            // a matched name.
            return;
          case "SimpleEqualControlCondition":
            BuildSimpleEqualControlCondition(conditionNode, ruleCtx);
            return;
          case "SimpleNotBlankControlCondition":
            BuildSimpleNotBlankControlCondition(conditionNode, ruleCtx);
            return;
          case "SimpleNotEqualControlCondition":
            BuildSimpleNotEqualControlCondition(conditionNode, ruleCtx);
            return;
          case "SimpleBlankControlCondition":
            BuildSimpleBlankControlCondition(conditionNode, ruleCtx);
            return;
          case "SubViewSimpleBlankControlCondition":
            BuildSubViewSimpleBlankControlCondition(conditionNode, ruleCtx);
            return;
          case "SubViewSimpleNotBlankControlCondition":
            BuildSubViewSimpleNotBlankControlCondition(conditionNode, ruleCtx);
            return;
          case "SubViewSimpleEqualControlCondition":
            BuildSubViewSimpleEqualControlCondition(conditionNode, ruleCtx);
            return;
          case "SubViewSimpleNotEqualControlCondition":
            BuildSubViewSimpleNotEqualControlCondition(conditionNode, ruleCtx);
            return;
          case "SubFormSimpleNotBlankControlCondition":
            BuildSubFormSimpleNotBlankControlCondition(conditionNode, ruleCtx);
            return;
          case "SubFormSimpleBlankControlCondition":
            BuildSubFormSimpleBlankControlCondition(conditionNode, ruleCtx);
            return;
          case "SubFormSimpleEqualControlCondition":
            BuildSubFormSimpleEqualControlCondition(conditionNode, ruleCtx);
            return;
          case "SubFormSimpleNotEqualControlCondition":
            BuildSubFormSimpleNotEqualControlCondition(conditionNode, ruleCtx);
            return;
          case "SimpleEqualFormControlCondition":
            BuildSimpleEqualFormControlCondition(conditionNode, ruleCtx);
            return;
          case "SimpleNotBlankFormControlCondition":
            BuildSimpleNotBlankFormControlCondition(conditionNode, ruleCtx);
            return;
          case "SimpleNotEqualFormControlCondition":
            BuildSimpleNotEqualFormControlCondition(conditionNode, ruleCtx);
            return;
          case "SimpleBlankFormControlCondition":
            BuildSimpleBlankFormControlCondition(conditionNode, ruleCtx);
            return;
          case "SubFormSimpleNotBlankFormControlCondition":
            BuildSubFormSimpleNotBlankFormControlCondition(conditionNode, ruleCtx);
            return;
          case "SubFormSimpleBlankFormControlCondition":
            BuildSubFormSimpleBlankFormControlCondition(conditionNode, ruleCtx);
            return;
          case "SubFormSimpleEqualFormControlCondition":
            BuildSubFormSimpleEqualFormControlCondition(conditionNode, ruleCtx);
            return;
          case "SubFormSimpleNotEqualFormControlCondition":
            BuildSubFormSimpleNotEqualFormControlCondition(conditionNode, ruleCtx);
            return;
          case "SimpleNotBlankFormParameterCondition":
            // false selects the form-parameter behaviour of this shared builder. The
            // view-parameter names further down call the same method with true.
            BuildSimpleNotBlankFormParameterCondition(conditionNode, ruleCtx, false);
            return;
          case "SimpleBlankFormParameterCondition":
            BuildSimpleBlankFormParameterCondition(conditionNode, ruleCtx, false);
            return;
          case "SubFormSimpleBlankFormParameterCondition":
            BuildSubFormSimpleBlankFormParameterCondition(conditionNode, ruleCtx);
            return;
          case "SubFormSimpleNotBlankFormParameterCondition":
            BuildSubFormSimpleNotBlankFormParameterCondition(conditionNode, ruleCtx);
            return;
          case "SimpleBlankViewParameterCondition":
            // This is the blank form-parameter builder reused for a view parameter, with true as
            // the only thing that tells the two cases apart.
            BuildSimpleBlankFormParameterCondition(conditionNode, ruleCtx, true);
            return;
          case "SimpleNotBlankViewParameterCondition":
            BuildSimpleNotBlankFormParameterCondition(conditionNode, ruleCtx, true);
            return;
          case "SubViewSimpleBlankViewParameterCondition":
            BuildSubViewSimpleBlankViewParameterCondition(conditionNode, ruleCtx);
            return;
          case "SubViewSimpleNotBlankViewParameterCondition":
            BuildSubViewSimpleNotBlankViewParameterCondition(conditionNode, ruleCtx);
            return;
          case "FormViewSimpleBlankViewParameterCondition":
            // The blank and not-blank FormView view-parameter names reach the same builder through
            // two separate cases. The builder gets no argument that tells them apart, so any
            // difference can only come from ruleCtx, the Name attribute written above, or instance
            // state.
            BuildFormViewSimpleViewParameterCondition(conditionNode, ruleCtx);
            return;
          // The blank and not-blank variants share this builder in the same way.
          case "SubFormViewSimpleBlankViewParameterCondition":
          case "SubFormViewSimpleNotBlankViewParameterCondition":
            BuildSubFormViewSimpleViewParameterCondition(conditionNode, ruleCtx);
            return;
          case "FormViewSimpleNotBlankViewParameterCondition":
            BuildFormViewSimpleViewParameterCondition(conditionNode, ruleCtx);
            return;
          // Equal and NotEqual share one builder. The operator can only come from the context or
          // the Name attribute already on the node.
          case "SimpleEqualViewParameterCondition":
          case "SimpleNotEqualViewParameterCondition":
            BuildSimpleViewParameterCondition(conditionNode, ruleCtx);
            return;
          case "SubViewSimpleEqualViewParameterCondition":
          case "SubViewSimpleNotEqualViewParameterCondition":
            BuildSubViewSimpleViewParameterCondition(conditionNode, ruleCtx);
            return;
          case "SubFormViewSimpleEqualViewParameterCondition":
          case "SubFormViewSimpleNotEqualViewParameterCondition":
            // Both SubFormView equal and not-equal names use the builder whose name says Equal, so
            // that name does not limit it to equality.
            BuildSubFormViewSimpleEqualViewParameterCondition(conditionNode, ruleCtx);
            return;
          case "SimpleEqualFormParameterCondition":
          case "SimpleNotEqualFormParameterCondition":
            // false marks these as form parameters. No view-parameter name in this switch reaches
            // this builder.
            BuildSimpleFormParameterCondition(conditionNode, ruleCtx, false);
            return;
          case "SubFormSimpleEqualFormParameterCondition":
          case "SubFormSimpleNotEqualFormParameterCondition":
            BuildSubFormSimpleEqualFormParameterCondition(conditionNode, ruleCtx);
            return;
          // Each current-activity-context kind pairs a client name with a Server-prefixed name
          // that maps to the same builder.
          case "ViewIsCurrentActivityContextCondition":
          case "ServerViewIsCurrentActivityContextCondition":
            BuildViewIsCurrentActivityContextCondition(conditionNode, ruleCtx);
            return;
          case "SubViewIsCurrentActivityContextCondition":
          case "ServerSubViewIsCurrentActivityContextCondition":
            BuildSubViewIsCurrentActivityContextCondition(conditionNode, ruleCtx);
            return;
          case "SubFormIsCurrentActivityContextCondition":
          case "ServerSubFormIsCurrentActivityContextCondition":
            BuildSubFormIsCurrentActivityContextCondition(conditionNode, ruleCtx);
            return;
          case "SubFormViewIsCurrentActivityContextCondition":
          case "ServerSubFormViewIsCurrentActivityContextCondition":
            BuildSubFormViewIsCurrentActivityContextCondition(conditionNode, ruleCtx);
            return;
          case "FormViewIsCurrentActivityContextCondition":
          case "ServerFormViewIsCurrentActivityContextCondition":
            BuildFormViewIsCurrentActivityContextCondition(conditionNode, ruleCtx);
            return;
          case "FormIsCurrentActivityContextCondition":
          case "ServerFormIsCurrentActivityContextCondition":
            BuildFormIsCurrentActivityContextCondition(conditionNode, ruleCtx);
            return;
          // Each render-mode name has its own builder, with no shared cases and no flag argument.
          case "ViewRenderModeCondition":
            BuildViewRenderModeCondition(conditionNode, ruleCtx);
            return;
          case "FormViewRenderModeCondition":
            BuildFormViewRenderModeCondition(conditionNode, ruleCtx);
            return;
          case "SubViewRenderModeCondition":
            BuildSubViewRenderModeCondition(conditionNode, ruleCtx);
            return;
          case "SubFormRenderModeCondition":
            BuildSubFormRenderModeCondition(conditionNode, ruleCtx);
            return;
          case "SubFormViewRenderModeCondition":
            BuildSubFormViewRenderModeCondition(conditionNode, ruleCtx);
            return;
          case "FormRenderModeCondition":
            BuildFormRenderModeCondition(conditionNode, ruleCtx);
            return;
        }
      }
      else
      {
        // Marks the node as untransformed when the context produced no rule condition name. Only
        // this flag is written, and no Name attribute is added.
        conditionNode.Attributes.Append(conditionNode.OwnerDocument.CreateAttribute("TransformFailed"));
        conditionNode.Attributes["TransformFailed"].Value = "true";
      }
    }
  }
}

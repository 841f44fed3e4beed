/*
 * Abstract executable item for a rule that follows an event. Its constructor sets the property
 * name and then calls SetModified(false), and code generation goes to an
 * EventSucceedingRuleCodeGenerator built on itself.
 */
using System.Windows.Forms;

using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Authoring.Design.Serialization;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Authoring
{
  public abstract class EventSucceedingRule : ExecutableItem
  {
    public EventSucceedingRule()
      : base()
    {
      PropertyName = "EventSucceedingRule";
      SetModified(false);
    }

    internal override ExecutableItemCodeGenerator CreateGenerator()
    {
      return new EventSucceedingRuleCodeGenerator(this);
    }
  }
}

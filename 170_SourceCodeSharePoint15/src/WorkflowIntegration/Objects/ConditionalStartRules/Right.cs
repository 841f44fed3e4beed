/*
 * The right-hand condition operand, with empty Key and Value by default, serialized by the base
 * helper under a "Right" element.
 */
using System.Xml.Linq;
namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
  public class Right : ConditionElement, IXmlParseable
  {
    public Right()
    {
      Key = string.Empty;
      Value = string.Empty;
    }

    public new XElement ToXElement()
    {
      XElement element = new XElement("Right");
      return ToXElement(element, this);
    }
  }
}

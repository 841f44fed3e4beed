/*
 * Four members, Group, FieldElement, FieldAttribute and None, numbered zero to three.
 */
namespace SourceCode.Workflow.Plugins.DataBrowser
{
  public enum XmlItemType
    {
      Group,
      FieldElement,
      FieldAttribute,
      None
      }
}

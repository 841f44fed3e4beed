/*
 * Describes a runtime context by an XPath and whether it is a list.
 */
namespace SourceCode.Workflow.Authoring
{
  public interface IRuntimeContextInfo
  {
    bool ContextIsList { get; }
    string ContextXPath { get; }
  }
}

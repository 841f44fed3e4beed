/*
 * Names the kinds of workflow activity, including destination, slot, single-instance and
 * subprocess forms.
 */
namespace SourceCode.Workflow.Authoring
{
  public enum ActivityTypes
  {
    DestinationInstanceParralel,
    DestinationInstanceSerial,
    SingleInstance,
    SlotInstanceParralel,
    NotSet,
    SubProcess,
    Interop,
    Tool
  }
}

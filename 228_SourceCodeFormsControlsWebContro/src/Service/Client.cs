/*
 * Status codes for worklist items and process instances, each member pinned to an explicit integer
 * value.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
  public enum WorklistStatus
  {
    Available = 0,
    Open = 1,
    Allocated = 2,
    Sleep = 3,
    Completed = 4,
  }
  public enum ProcessStatus
  {
    Error = 0,
    Running = 1,
    Active = 2,
    Completed = 3,
    Stopped = 4,
    Deleted = 5,
    New = 6,
  }
}

/*
 * Line directions Left to Down, numbered 1 to 4; 0 names none.
 */
namespace SourceCode.Workflow.Design
{
  public enum ProcessViewLineDirections
  {
    Left = 1,
    Right = 2,
    Up = 3,
    Down = 4
  }
}

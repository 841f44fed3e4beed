/*
 * Holds the mouse point where a selection drag began, fixed at construction.
 */
using System.Windows;

namespace SourceCode.Workflow.VisualDesigners
{
	  internal class ProcessSelectionData
  {
    private Point _mouseStart;

    public ProcessSelectionData(Point mouseStart)
    {
      _mouseStart = mouseStart;
    }

    internal Point MouseStart
    {
      get { return _mouseStart; }
    }
  }
}

/*
 * Supplies an ICanvasHost whose Element starts as a new empty FrameworkElement and can be swapped
 * through its setter.
 */
using SourceCode.Workflow.Design;
using FrameworkElement = System.Windows.FrameworkElement; 

namespace SourceCode.MelneLin
{
  public class BeltaTiaHost : ICanvasHost
  {

    private FrameworkElement _element;

    public BeltaTiaHost()
    {
      this._element = new FrameworkElement();
    }

    #region ICanvasHost Members

    public FrameworkElement Element
    {
      get { return this._element; }
      set { this._element = value; }
    }

    #endregion
  }
}

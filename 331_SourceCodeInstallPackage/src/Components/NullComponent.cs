/*
 * Component with fixed values: action None and category Unknown. Setting either property, or
 * calling Execute, always throws.
 */
namespace SourceCode.Install.Package.Components
{
  public class NullComponent : Component
  {
    public override ComponentAction ComponentAction
    {
      get => ComponentAction.None;
      set => throw new System.Exception("Cannot set component action for null component");
    }

    public override ComponentCategory ComponentCategory
    {
      get => ComponentCategory.Unknown;
      set => throw new System.Exception("Cannot set component category for null component");
    }

    /// <summary>
    /// Always false, so dependency checks never treat this component as ready.
    /// </summary>
    public override bool DependenciesMet => false;

    public override bool Execute(bool stamp = true)
    {
      throw new System.Exception("Cannot execute null component");
    }
  }
}

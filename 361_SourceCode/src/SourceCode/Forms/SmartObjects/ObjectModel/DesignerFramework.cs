/*
 * Adapts AppFramework.DesignerFramework to IDesignerFramework by forwarding the recent-category
 * update to the wrapped instance.
 */
namespace SourceCode.Forms.SmartObjects.ObjectModel
{
  internal class DesignerFramework : IDesignerFramework
  {
    private readonly AppFramework.DesignerFramework _df;

    public DesignerFramework(AppFramework.DesignerFramework df)
    {
      _df = df;
    }

    public void UpdateRecentUserCategories(int catId)
    {
      _df.UpdateRecentUserCategories(catId);
    }
  }
}

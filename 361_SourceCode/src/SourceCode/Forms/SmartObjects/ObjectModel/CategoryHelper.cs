/*
 * Wraps a Utilities.CategoryHelper behind ICategoryHelper. It forwards the existence check and
 * category lookup unchanged.
 */
using System;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.SmartObjects.ObjectModel
{
  internal class CategoryHelper : ICategoryHelper, IDisposable
  {
    private Utilities.CategoryHelper _helper;

    public CategoryHelper(Utilities.CategoryHelper helper)
    {
      _helper = helper;
    }

    public void Dispose()
    {
      // Disposing the wrapper disposes the wrapped helper, so the wrapper owns it once
      // constructed.
      _helper.Dispose();
    }

    public bool DoesObjectExistInCategory(Guid objectGuid)
    {
      return _helper.DoesObjectExistInCategory(objectGuid);
    }

    public Utilities.CategoryHelper.Category GetCategory(int catId)
    {
      return _helper.GetCategory(catId);
    }
  }
}

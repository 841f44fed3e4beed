/*
 * Loads a persisted object as raw JSON text or as type T.
 */
using SourceCode.Framework;

namespace SourceCode.Designer.Client
{
  public interface ILoad
  {
    string LoadJsonString(PersistableObject persistableObject);
    T Load<T>(PersistableObject persistableObject);
  }
}

/*
 * Deploys a model object and returns a result of caller-chosen type T.
 */
using SourceCode.Framework.Deployment;

namespace SourceCode.Designer.Client
{
  public interface IDeploy
  {
    T Deploy<T>(object modelObject);
    T DeployWithErrorContext<T>(object modelObject);
  }
}

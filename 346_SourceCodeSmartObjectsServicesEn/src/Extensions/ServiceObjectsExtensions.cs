/*
 * Finds the first service object in a collection whose metadata display name equals the given text
 * exactly, or null when none matches.
 */
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
  public static class ServiceObjectsExtensions
  {
    #region Methods

    public static ServiceObject GetOnDisplayName(this ServiceObjects serviceObjects, string displayName)
    {
      return serviceObjects.Where(i => (i.MetaData.DisplayName == displayName)).FirstOrDefault();
    }

    #endregion Methods
  }
}

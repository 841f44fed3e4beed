#region Imports

using SimpleInjector;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects;
using System;
using System.Linq;

#endregion

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    /// <summary>
    /// Container helper.
    /// </summary>
    public interface IContainerHelper
    {
        #region Interfaces

        /// <summary>
        /// Get describable service object from container.
        /// </summary>
        /// <param name="type">The type of describable service object.</param>
        /// <returns>The <see cref="IDescribableServiceObject"/>.</returns>
        IDescribableServiceObject GetDescribableServiceObject(Type type);

        #endregion
    }
}

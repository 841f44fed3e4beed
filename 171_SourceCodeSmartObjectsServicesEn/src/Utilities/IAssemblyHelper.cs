#region Imports

using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects;
using System;

#endregion

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    /// <summary>
    /// Assembly helper.
    /// </summary>
    public interface IAssemblyHelper
    {
        #region Interfaces

        /// <summary>
        /// Get types that implements <see cref="IDescribableServiceObject"/>.
        /// </summary>
        /// <returns>Describable service object types.</returns>
        Type[] GetDescribableServiceObjectTypes();

        #endregion
    }
}

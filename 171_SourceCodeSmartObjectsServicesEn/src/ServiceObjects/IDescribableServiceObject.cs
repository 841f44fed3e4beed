#region Imports

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

#endregion

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects
{
    /// <summary>
    /// Describable service object.
    /// </summary>
    public interface IDescribableServiceObject
    {
        /// <summary>
        /// Describe schema of the service object.
        /// </summary>
        /// <returns>The <see cref="ServiceObject"/></returns>
        ServiceObject DescribeSchema();
    }
}

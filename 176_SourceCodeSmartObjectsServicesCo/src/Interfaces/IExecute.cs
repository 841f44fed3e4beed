using System.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Common.Interfaces
{
    /// <summary>
    /// Provides an interface to complete the execution of a Method.
    /// </summary>
    public interface IExecute<T> where T: IServiceSettings
    {
        /// <summary>
        /// Executes the specified <see cref="ServiceObject"/>.
        /// </summary>
        /// <param name="serviceObject">The CALRELIO <see cref="ServiceObject"/>.</param>
        /// <returns>Service execution results.</returns>
        DataTable Execute(ServiceObject serviceObject);

        /// <summary>
        /// The IServiceSettings.
        /// </summary>
        /// <value>
        /// The IServiceSettings.
        /// </value>
        T ServiceSettings { get; set; }
    }
}

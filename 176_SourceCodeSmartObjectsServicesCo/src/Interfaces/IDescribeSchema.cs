using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Common.Interfaces
{
    /// <summary>
    /// Provides an interface to manipulate <see cref="ServiceInstance"/>.
    /// </summary>
    public interface IDescribeSchema<T> where T: IServiceSettings
    {
        /// <summary>
        /// Describes the schema, by creating a <see cref="ServiceInstance"/> and its <see cref="ServiceObject"/>'s.
        /// </summary>
        /// <param name="serviceInstance">Empty <see cref="ServiceInstance"/>.</param>
        void DescribeSchema(ServiceInstance serviceInstance);

        /// <summary>
        /// The <see cref="IServiceSettings"/>.
        /// </summary>
        /// <value>
        /// The <see cref="IServiceSettings"/>.
        /// </value>
        T ServiceSettings { get; set; }
    }
}

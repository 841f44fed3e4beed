namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using Authoring = SourceCode.SmartObjects.Authoring;

    /// <summary>
    /// ???? (ServiceInstance) provides metadata about a instance of a service.
    /// </summary>
    public class ServiceInstance
    {
        /// <summary>Gets or sets a custom description. The CALRELIO definition for what a description may contain may not be properly followed in all cases.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets a friendly name for this instance or identifies if this is a single instance or a pooled instance.</summary>
        public string DisplayName { get; set; }

        /// <summary>Gets or sets a GUID that uniquely identifies the target object.</summary>
        public System.Guid Guid { get; set; }

        /// <summary>Gets or sets the name that uniquely identifies this instance within its service.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets friendly name for the type of service.</summary>
        public string ServiceTypeDisplayName { get; set; }

        /// <summary>Gets or sets a GUID that uniquely identifies the associated service.</summary>
        public System.Guid ServiceTypeGuid { get; set; }

        /// <summary>Gets or sets some data used to by the associated service to generate calls to the target.</summary>
        public string Detail { get; set; }

        /// <summary>
        /// Copies the instance's own fields plus its parent service's GUID and display name. Value,
        /// its Metadata and its Service must all be non-null, or this throws.
        /// </summary>
        internal static ServiceInstance Convert(Authoring.ServiceInstance value)
        {
            return new ServiceInstance
            {
                // Source Content
                Name = value.Name,
                Guid = value.Guid,
                DisplayName = value.DisplayName,
                Description = value.Metadata.Description,

                // Reference Content
                ServiceTypeGuid = value.Service.Guid,
                ServiceTypeDisplayName = value.Service.DisplayName
            };
        }

        /// <summary>
        /// Deferred: nothing is converted until the result is enumerated, and each pass converts
        /// again.
        /// </summary>
        internal static IEnumerable<ServiceInstance> GetEnumerable(IEnumerable<Authoring.ServiceInstance> values)
        {
            foreach (Authoring.ServiceInstance value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }

        /// <summary>
        /// Flattens every instance of every service into one sequence. The result selector keeps
        /// only the instance; its parent service is read again from the instance inside Convert.
        /// </summary>
        internal static IEnumerable<ServiceInstance> GetEnumerable(Authoring.ServiceExplorer serviceExplorer)
        {
            return GetEnumerable(serviceExplorer.Services.OfType<Authoring.Service>().SelectMany(st => st.ServiceInstances.OfType<Authoring.ServiceInstance>(), (st, si) => si));
        }
    }
}

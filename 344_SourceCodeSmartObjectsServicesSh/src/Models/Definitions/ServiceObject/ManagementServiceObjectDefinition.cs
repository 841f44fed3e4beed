using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject
{
    /// <summary>
    /// Instances are cached in a static set and shared for the whole process, and they are only
    /// ever created through GetInstance.
    /// </summary>
    public class ManagementServiceObjectDefinition : IServiceObjectDefinition
    {
        /// <summary>
        /// The instances container
        /// </summary>
        private static readonly ISet<ManagementServiceObjectDefinition> Instances = new HashSet<ManagementServiceObjectDefinition>();

        /// <summary>
        /// Gets the service object name used in the CALRELIO server (i.e. Expenses).
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the display name to use in the CALRELIO server (i.e. Expenses).
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the SharePoint service object type.
        /// </summary>
        /// <value>The name.</value>
        public string Type { get; private set; }

        /// <summary>
        /// Gets the service properties.
        /// </summary>
        /// <value>The service properties.</value>
        public ISet<IServicePropertyDefinition> ServiceProperties { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagementServiceObjectDefinition"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="type">The type.</param>
        /// <param name="serviceProperties">The service properties.</param>
        private ManagementServiceObjectDefinition(string name, string displayName, string type, ISet<IServicePropertyDefinition> serviceProperties)
        {
            // The name that is stored is the generated system name, not the raw name that was
            // passed in.
            var systemName = ConfigHelper.GenerateServiceObjectSystemName(name);
            Name = systemName;
            DisplayName = displayName;
            Type = type;
            ServiceProperties = serviceProperties;
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="type">The type.</param>
        /// <param name="serviceProperties">The service properties.</param>
        /// <returns></returns>
        internal static ManagementServiceObjectDefinition GetInstance(string name, string displayName, string type, ISet<IServicePropertyDefinition> serviceProperties)
        {
            // A cached instance matches on system name, display name and type, all compared
            // case-insensitively, and the serviceProperties argument plays no part in the match.
            var smartObjectDefinition = Instances.FirstOrDefault(i =>
                StringComparer.OrdinalIgnoreCase.Equals(i.Name, ConfigHelper.GenerateServiceObjectSystemName(name)) &&
                StringComparer.OrdinalIgnoreCase.Equals(i.DisplayName, displayName) &&
                StringComparer.OrdinalIgnoreCase.Equals(i.Type, type));

            if (smartObjectDefinition == null)
            {
                var newInstance = new ManagementServiceObjectDefinition(name, displayName, type, serviceProperties);
                Instances.Add(newInstance);
                return newInstance;
            }

            // On a match the cached instance is returned with its original service properties, and
            // the properties passed in this call are ignored.
            return smartObjectDefinition;
        }
    }
}

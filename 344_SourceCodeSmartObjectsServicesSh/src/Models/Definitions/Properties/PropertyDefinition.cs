/*
 * Interns property definitions in one process-wide set, so that a matching name, display name and
 * type yield one shared object. It also turns any definition into a ServiceSDK Property whose
 * metadata carries the definition's service properties as a keyed dictionary. The constructor is
 * private, so new instances come only from GetInstance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    public class PropertyDefinition : IPropertyDefinition
    {
        /// <summary>
        /// Shared by every caller for the life of the process. The class does not override Equals,
        /// so the set compares by reference and lookups depend on the scan in GetInstance.
        /// </summary>
        private static readonly ISet<PropertyDefinition> _instances = new HashSet<PropertyDefinition>();

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public SoType SoType { get; private set; }

        public ISet<IServicePropertyDefinition> ServiceProperties { get; private set; }

        private PropertyDefinition(string name, string displayName, SoType soType, ISet<IServicePropertyDefinition> serviceProperties)
        {
            Name = name;
            DisplayName = displayName;
            SoType = soType;
            ServiceProperties = serviceProperties;
        }

        /// <summary>
        /// A call with exactly three arguments binds to this overload rather than the
        /// optional-parameter one, and it passes a fresh empty set through.
        /// </summary>
        public static PropertyDefinition GetInstance(string name, string displayName, SoType soType)
        {
            return GetInstance(name, displayName, soType, new HashSet<IServicePropertyDefinition>());
        }

        public static PropertyDefinition GetInstance(string name, string displayName, SoType soType = SoType.Text, ISet<IServicePropertyDefinition> serviceProps = null)
        {
            var serviceProperties = serviceProps ?? new HashSet<IServicePropertyDefinition>();
            // Name and display name match ignoring case, but the type must match exactly.
            // GetInstance("Id","ID") therefore returns the object an earlier
            // GetInstance("ID","Id") made, and on such a hit the caller's serviceProps are
            // discarded in favour of the first caller's set.
            var propertyDefinition = _instances.FirstOrDefault(i => StringComparer.OrdinalIgnoreCase.Equals(i.Name, name)
                                                                    && StringComparer.OrdinalIgnoreCase.Equals(i.DisplayName, displayName)
                                                                    && i.SoType.Equals(soType));
            if (propertyDefinition == null)
            {
                PropertyDefinition instance = new PropertyDefinition(name, displayName, soType, serviceProperties);
                _instances.Add(instance);
                return instance;
            }

            return propertyDefinition;
        }

        public static Property GetProperty(IPropertyDefinition propertyDefinition)
        {
            if (propertyDefinition == null)
            {
                throw new ArgumentNullException("propertyDefinition");
            }

            HybridDictionary hd = new HybridDictionary();
            // A null set is read as empty, and HybridDictionary.Add throws ArgumentException when
            // two entries share a PropertyName.
            foreach (var item in propertyDefinition.ServiceProperties ?? Enumerable.Empty<IServicePropertyDefinition>())
            {
                hd.Add(item.PropertyName, item.PropertyValue);
            }

            // The CLR type comes from SoType through GetNetType, and the display name and the
            // service-property dictionary travel in the MetaData, whose second value is an empty
            // string.
            Property property = new Property(propertyDefinition.Name,
                                             propertyDefinition.SoType.GetNetType(),
                                             propertyDefinition.SoType,
                                             new MetaData(propertyDefinition.DisplayName,
                                                          string.Empty,
                                                          new Service(hd)));
            return property;
        }
    }
}

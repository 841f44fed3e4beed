/*
 * Hands out shared parameter definitions, each a name, a display name and a SoType, and turns any
 * parameter definition into an SDK MethodParameter. The constructor is private, so GetInstance is
 * the only way to create one. GetInstance first looks in a static cache and creates and stores a
 * new object only when no match exists. GetParameter then maps a definition onto the SDK type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Parameters
{
    public class ParameterDefinition : Interfaces.IParameterDefinition
    {
        /// <summary>
        /// Process-wide cache filled only by GetInstance. Matches are found by scanning it field by
        /// field, not by hashing.
        /// </summary>
        private static readonly ISet<ParameterDefinition> Instances =
            new HashSet<ParameterDefinition>();

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public SoType SoType { get; private set; }

        private ParameterDefinition(string name, string displayName, SoType soType)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.SoType = soType;
        }

        public static ParameterDefinition GetInstance(string name, string displayName, SoType soType)
        {
            // A match needs the same name and display name, ignoring case, and an equal SoType.
            // For example, ("listurl", "LIST URL", SoType.Text) returns the same object as
            // ParameterDefinitions.ListUrl.
            var instance = Instances.FirstOrDefault(i => StringComparer.OrdinalIgnoreCase.Equals(i.Name, name)
                                                        && StringComparer.OrdinalIgnoreCase.Equals(i.DisplayName, displayName)
                                                        && i.SoType.Equals(soType));
            if (instance == null)
            {
                var service = new ParameterDefinition(name, displayName, soType);
                Instances.Add(service);
                return service;
            }

            return instance;
        }

        public static MethodParameter GetParameter(IParameterDefinition parameterDefinition)
        {
            if (parameterDefinition == null) throw new ArgumentNullException(nameof(parameterDefinition));
            // The .NET type comes from the SoType. The display name goes into MetaData with an
            // empty description.
            return new MethodParameter(parameterDefinition.Name, parameterDefinition.SoType.GetNetType(), parameterDefinition.SoType, new MetaData(parameterDefinition.DisplayName, string.Empty));
        }
    }
}

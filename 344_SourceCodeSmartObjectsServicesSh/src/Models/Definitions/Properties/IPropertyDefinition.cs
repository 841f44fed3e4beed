/*
 * Describes a property by name, display name and SoType, with a set of name and value service
 * properties attached. Because the set is an ISet, it keeps no duplicates under the elements'
 * equality.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties
{
    public interface IPropertyDefinition
    {
        string Name { get; }

        SoType SoType { get; }

        string DisplayName { get; }

        ISet<IServicePropertyDefinition> ServiceProperties { get; }
    }
}

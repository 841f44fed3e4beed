/*
 * Describes a service object by name, display name and type string, plus a set of name and value
 * service properties.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces
{
    public interface IServiceObjectDefinition
    {
        string Name { get; }

        string DisplayName { get; }

        string Type { get; }

        ISet<IServicePropertyDefinition> ServiceProperties { get; }
    }
}

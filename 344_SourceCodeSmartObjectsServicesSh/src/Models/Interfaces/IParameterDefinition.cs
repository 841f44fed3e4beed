/*
 * Describes a parameter by name, display name and SoType, all read-only.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces
{
    public interface IParameterDefinition
    {
        string Name { get; }

        string DisplayName { get; }

        SoType SoType { get; }
    }
}

/*
 * Container contract used by the broker: a boolean Verify check, and lookup of a describable
 * service object by .NET type.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    using Common;
    using Constants;
    using Methods;
    using ServiceObjects;
    using SimpleInjector;
    using Wrappers.Interfaces;

    internal interface IContainerHelper
    {
        bool Verify();

        IDescribableServiceObject GetDescribableServiceObject(System.Type type);
    }
}

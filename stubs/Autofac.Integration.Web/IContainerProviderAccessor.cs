// Stand-in (see the project file): what the application class exposes so that pages and hubs find
// the container.
namespace Autofac.Integration.Web
{
    public interface IContainerProviderAccessor
    {
        IContainerProvider ContainerProvider { get; }
    }
}

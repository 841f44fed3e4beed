// Stand-in (see the project file): the application's container and the scope of the current request.
namespace Autofac.Integration.Web
{
    public interface IContainerProvider
    {
        ILifetimeScope ApplicationContainer { get; }

        ILifetimeScope RequestLifetime { get; }
    }
}

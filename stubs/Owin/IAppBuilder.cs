// Stand-in (see the project file): the host hands it to the application, which registers its
// middlewares in order; a middleware type is built with the next one and the arguments given.
namespace Owin
{
    public interface IAppBuilder
    {
        IAppBuilder Use(object middleware, params object[] args);
    }
}

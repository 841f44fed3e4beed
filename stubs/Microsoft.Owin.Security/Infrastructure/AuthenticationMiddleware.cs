// Stand-in (see the project file): runs a fresh handler of its scheme for each request: the
// handler authenticates, the rest of the pipeline runs, then the handler adds its challenge.
using System.Threading.Tasks;

namespace Microsoft.Owin.Security.Infrastructure
{
    public abstract class AuthenticationMiddleware<TOptions> : OwinMiddleware where TOptions : AuthenticationOptions
    {
        protected AuthenticationMiddleware(OwinMiddleware next, TOptions options)
            : base(next)
        {
            Options = options;
        }

        public TOptions Options { get; set; }

        public override async Task Invoke(IOwinContext context)
        {
            AuthenticationHandler<TOptions> handler = CreateHandler();
            await handler.Initialize(Options, context);
            if (Next != null)
                await Next.Invoke(context);
            await handler.Teardown();
        }

        protected abstract AuthenticationHandler<TOptions> CreateHandler();
    }
}

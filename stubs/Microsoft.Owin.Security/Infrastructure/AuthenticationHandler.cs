// Stand-in (see the project file): one request's run of a scheme. An active scheme's ticket
// becomes (an identity of) the request's user; the challenge is applied once the pipeline ran.
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security.Infrastructure
{
    public abstract class AuthenticationHandler<TOptions> where TOptions : AuthenticationOptions
    {
        private Task<AuthenticationTicket> _authenticate;

        protected IOwinContext Context { get; private set; }

        protected IOwinRequest Request { get { return Context.Request; } }

        protected IOwinResponse Response { get { return Context.Response; } }

        public TOptions Options { get; private set; }

        internal async Task Initialize(TOptions options, IOwinContext context)
        {
            Options = options;
            Context = context;
            if (Options.AuthenticationMode == AuthenticationMode.Active)
            {
                AuthenticationTicket ticket = await AuthenticateAsync();
                if (ticket != null && ticket.Identity != null)
                {
                    var principal = Request.User as ClaimsPrincipal;
                    if (principal != null && principal.Identity != null && principal.Identity.IsAuthenticated)
                        principal.AddIdentity(ticket.Identity);
                    else
                        Request.User = new ClaimsPrincipal(ticket.Identity);
                }
            }
        }

        internal Task Teardown()
        {
            // Only the challenge is applied here. Katana's teardown also runs
            // ApplyResponseGrantAsync, and its handlers have an InvokeAsync step that can end the
            // request, which this base lacks.
            return ApplyResponseChallengeAsync();
        }

        public Task<AuthenticationTicket> AuthenticateAsync()
        {
            return _authenticate ?? (_authenticate = AuthenticateCoreAsync());
        }

        protected abstract Task<AuthenticationTicket> AuthenticateCoreAsync();

        protected virtual Task ApplyResponseChallengeAsync()
        {
            return Task.FromResult<object>(null);
        }
    }
}

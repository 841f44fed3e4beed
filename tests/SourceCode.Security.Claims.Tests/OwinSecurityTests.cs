/*
 * Runs the core OWIN authentication middlewares through a hand-built pipeline, not a real OWIN
 * host. Pipeline records each Use call. On Run it builds the middleware types from last to first,
 * so each one wraps the next, and ends the chain in an Application adapter around the test's
 * delegate. It then sets the Authorization header and waits for the request to finish. Ticket
 * builds the validator results: a ticket with a Name claim, or null when a scheme should not
 * authenticate. The tests read the user the application saw and the WWW-Authenticate challenge
 * left on a 401.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Owin;
using SourceCode.Owin.Security;
using SourceCode.Owin.Security.Windows;
using Xunit;

namespace SourceCode.Security.Claims.Tests
{
    public class OwinSecurityTests
    {
        /// <summary>
        /// The OWIN host's part: it builds the registered middlewares in order, each over the next,
        /// ending in the application, and runs a request through them.
        /// </summary>
        private sealed class Pipeline : IAppBuilder
        {
            /// <summary>
            /// Each middleware's type and extra constructor arguments, kept in registration order.
            /// </summary>
            private readonly List<Tuple<Type, object[]>> _middlewares = new List<Tuple<Type, object[]>>();

            public IAppBuilder Use(object middleware, params object[] args)
            {
                // Only Type registrations are supported; the cast throws for any other object.
                _middlewares.Add(Tuple.Create((Type)middleware, args));
                return this;
            }

            public IOwinContext Run(Func<IOwinContext, Task> application, string authorization = null)
            {
                OwinMiddleware next = new Application(application);
                // Walking backwards makes the first registered middleware the outermost. For A
                // then B, B wraps the application and A wraps B, so a request enters A first. Each
                // constructor gets the next middleware first, then its registered arguments.
                foreach (var middleware in Enumerable.Reverse(_middlewares))
                    next = (OwinMiddleware)Activator.CreateInstance(middleware.Item1, new object[] { next }.Concat(middleware.Item2).ToArray());
                // Every Run builds a fresh chain and context, so no middleware or response state
                // carries between requests.
                var context = new OwinContext();
                context.Request.Headers.Set("Authorization", authorization);
                // Wait blocks until the whole chain completes, so the returned context holds the
                // final status and headers.
                next.Invoke(context).Wait();
                return context;
            }

            private sealed class Application : OwinMiddleware
            {
                private readonly Func<IOwinContext, Task> _run;

                /// <summary>
                /// The innermost link has no next middleware, hence base(null).
                /// </summary>
                public Application(Func<IOwinContext, Task> run) : base(null) { _run = run; }

                public override Task Invoke(IOwinContext context) { return _run(context); }
            }
        }

        private static Task<AuthenticationTicket> Ticket(string name)
        {
            // The identity gets the authentication type "test", which makes it authenticated; a
            // null name gives a null ticket, meaning not authenticated.
            return Task.FromResult(name == null ? null : new AuthenticationTicket(new ClaimsIdentity(new[] { new Claim(System.Security.Claims.ClaimTypes.Name, name) }, "test"), null));
        }

        [Fact]
        public void TheCoreAuthenticationRunsTheApiKeyThenTheWindowsSchemeAndChallengesWithNtlm()
        {
            var pipeline = new Pipeline();
            pipeline.UseCoreAuthentication(new CoreAuthenticationOptions("urn:api")
            {
                UseApiKeyAuthentication = true,
                OnValidateApiKey = request => Ticket(request.Headers.Get("Authorization") == "key-1" ? "K2:api" : null),
                UseWindowsAuthentication = true,
                OnValidateWindows = () => Ticket(null)
            });

            string user = null;
            // With key-1 the API-key validator returns a ticket, and the application sees its name
            // even though the Windows validator returns none.
            pipeline.Run(context => { user = context.Request.User?.Identity?.Name; return Task.FromResult(0); }, "key-1");
            Assert.Equal("K2:api", user);

            // With key-2 neither validator gives a ticket, so the user stays null. When the
            // application answers 401, the only challenge added is NTLM, since Get returns the
            // single header value.
            IOwinContext refused = pipeline.Run(context => { context.Response.StatusCode = 401; return Task.FromResult(0); }, "key-2");
            Assert.Null(refused.Request.User);
            Assert.Equal("NTLM", refused.Response.Headers.Get("WWW-Authenticate"));
        }

        [Fact]
        public void TheBasicChallengeIsTheWindowsSchemesOnlyWithoutWindowsUnlessAsked()
        {
            // Each case gives Windows on or off, UseBasicChallenge, and the expected Basic
            // challenge. Basic alone challenges, but with Windows enabled the Basic challenge is
            // left out unless UseBasicChallenge is true.
            foreach (var (windows, asked, challenge) in new[] { (false, (bool?)null, "Basic realm=api"), (true, null, null), (true, true, "Basic realm=api") })
            {
                var pipeline = new Pipeline();
                pipeline.UseCoreAuthentication(new CoreAuthenticationOptions("api")
                {
                    UseBasicAuthentication = true,
                    OnValidateBasic = header => Ticket(null),
                    UseWindowsAuthentication = windows,
                    OnValidateWindows = () => Ticket(null),
                    UseBasicChallenge = asked
                });
                // The Basic credentials are refused by the null ticket, so the 401 leaves with
                // whatever challenges the schemes add. GetValues is null-checked because a case
                // may add no header at all.
                IOwinContext context = pipeline.Run(c => { c.Response.StatusCode = 401; return Task.FromResult(0); }, "Basic dTpw");
                Assert.Equal(challenge, context.Response.Headers.GetValues("WWW-Authenticate")?.FirstOrDefault(v => v.StartsWith("Basic")));
            }
        }

        [Fact]
        public void TheWindowsSchemeRegisteredOnItsOwnChallengesWithNtlm()
        {
            var pipeline = new Pipeline();
            // The Windows scheme alone, with no realm and no Authorization header sent.
            pipeline.UseWindowsAuthentication(new WindowsAuthenticationOptions { OnValidateWindows = () => Ticket(null) });
            IOwinContext context = pipeline.Run(c => { c.Response.StatusCode = 401; return Task.FromResult(0); });
            Assert.Equal("NTLM", context.Response.Headers.Get("WWW-Authenticate"));
        }
    }
}

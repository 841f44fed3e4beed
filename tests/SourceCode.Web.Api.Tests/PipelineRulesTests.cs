/*
 * Calls parts of the Web API request pipeline directly, without hosting them: the serialNumber
 * value provider, the status mapping in the exception filter, Basic header parsing against
 * security labels, enum query binding, and the authentication message handler. ActionContext
 * builds a minimal action context whose request carries its own HttpConfiguration and whose route
 * data may hold serialNumber; the other helpers wrap it. Labels answers only the IDataContext
 * members these paths use and throws NotSupportedException from the rest, so an unexpected call
 * fails the test. The last test swaps the process-wide dependency resolver and restores it in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;
using SourceCode.Security.OAuth;
using SourceCode.Security.Web;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Pipeline;
using SourceCode.Web.Api.Common.Security;
using SourceCode.Web.Api.Workflow.Handlers;
using Xunit;

namespace SourceCode.Web.Api.Tests
{
    public class PipelineRulesTests
    {
        private static HttpActionContext ActionContext(string serialNumber)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/tasks/x");
            // The configuration is stored under the property key Web API uses to find it from a
            // request.
            request.Properties[HttpPropertyKeys.HttpConfigurationKey] = new HttpConfiguration();
            var values = new HttpRouteValueDictionary();
            // A null serial number leaves the key out entirely, so the provider sees a missing
            // value rather than an empty one.
            if (serialNumber != null)
                values["serialNumber"] = serialNumber;
            return new HttpActionContext { ControllerContext = new HttpControllerContext { Request = request, RouteData = new HttpRouteData(new HttpRoute(), values) } };
        }

        private static HttpStatusCode BadValue(string serialNumber)
        {
            var provider = new SerialNumberUriValueProvider(ActionContext(serialNumber));
            // Returns the status of the HttpResponseException thrown by GetValue; if GetValue
            // doesn't throw, Assert.Throws fails the test.
            return Assert.Throws<HttpResponseException>(() => provider.GetValue("serialNumber")).Response.StatusCode;
        }

        [Fact]
        public void ASerialNumberIsTakenFromTheRouteOnlyAsTwoNumbersJoinedByAnUnderscore()
        {
            // "12_345" passes through unchanged as RawValue, while a hyphen, a blank or a missing
            // value each give 400.
            Assert.Equal("12_345", new SerialNumberUriValueProvider(ActionContext("12_345")).GetValue("serialNumber").RawValue);
            Assert.Equal(HttpStatusCode.BadRequest, BadValue("12-345"));
            Assert.Equal(HttpStatusCode.BadRequest, BadValue(" "));
            Assert.Equal(HttpStatusCode.BadRequest, BadValue(null));
        }

        private static HttpStatusCode Filtered(Exception exception)
        {
            var context = new HttpActionExecutedContext(ActionContext("1_1"), exception);
            new ApiExceptionFilter().OnException(context);
            // OnException must set context.Response; if it didn't, this line would throw a
            // NullReferenceException.
            return context.Response.StatusCode;
        }

        [Fact]
        public void ExceptionsFromAnActionAnswerWithTheirStatus()
        {
            // An ApiException keeps its own status. A ClientException saying "Authentication
            // failed" gives 401, while other client errors, including a numbered one, and any
            // other exception give 500.
            Assert.Equal(HttpStatusCode.BadRequest, Filtered(new ApiException("bad xml", HttpStatusCode.BadRequest)));
            Assert.Equal(HttpStatusCode.Unauthorized, Filtered(new ClientException("Authentication failed")));
            Assert.Equal(HttpStatusCode.InternalServerError, Filtered(new ClientException("26030 connection lost")));
            Assert.Equal(HttpStatusCode.InternalServerError, Filtered(new InvalidOperationException()));
        }

        private class Labels : IDataContext
        {
            public IList<string> SecurityLabels => new[] { "CALRELIO", "AD" };
            public string DefaultSecurityLabel => "AD";
            /// <summary>
            /// A name that already has a backslash keeps its domain; a bare name is prefixed with
            /// "DOM\".
            /// </summary>
            public string FormatUsername(string name, string label) => name.Contains("\\") ? name : "DOM\\" + name;
            public SmartObject GetSmartObject(string smartObjectName) => throw new NotSupportedException();
            public bool IsAdminUser(IPrincipal authenticatedUser) => throw new NotSupportedException();
            /// <summary>
            /// Set by a test; Authenticate calls it and throws when it is null.
            /// </summary>
            public Func<K2AuthenticationIdentity, bool> OnAuthenticate;
            public bool Authenticate(K2AuthenticationIdentity k2Identity) => OnAuthenticate != null ? OnAuthenticate(k2Identity) : throw new NotSupportedException();
            public Guid GetEnvironmentID() => throw new NotSupportedException();
            public List<OAuthResource> GetOAuthValidationResources() => throw new NotSupportedException();
            public void RunAsAppPool(Action action) => throw new NotSupportedException();
            public bool TryGetApiSettings(out Dictionary<string, string> settings, out ApiCorsSettings corsSettings) => throw new NotSupportedException();
            public bool TryGetGeneralSettings(out Dictionary<string, string> settings) => throw new NotSupportedException();
            public bool TryGetCorsSettings(out ApiCorsSettings settings) => throw new NotSupportedException();
            public bool ValidateApiToken(string token) => throw new NotSupportedException();
        }

        private static K2AuthenticationIdentity Parse(string credentials)
        {
            IDataContext labels = new Labels();
            var header = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.Default.GetBytes(credentials)));
            // The data context is passed by ref, so the parser may swap it; null is returned when
            // parsing fails.
            return Validation.TryParseAuthorizationHeader(header, out var identity, ref labels) ? identity : null;
        }

        [Fact]
        public void BasicCredentialsNameALabelOnlyWhenTheServerKnowsIt()
        {
            // "CALRELIO" is a known label, so it becomes Label. "bob" has no backslash, so
            // FormatUsername gives "DOM\bob", which splits into domain DOM and name bob.
            // Everything after the next colon, "p:w", is the password, colon included.
            var labelled = Parse("CALRELIO:bob:p:w");
            Assert.Equal(new[] { "CALRELIO", "DOM", "bob", "p:w" }, new[] { labelled.Label, labelled.Domain, labelled.Name, labelled.Password });
            // "bob" is not a known label, so DefaultSecurityLabel "AD" is used, and the password
            // "p:w" still keeps its colon.
            var unlabelled = Parse("bob:p:w");
            Assert.Equal(new[] { "AD", "DOM", "bob", "p:w" }, new[] { unlabelled.Label, unlabelled.Domain, unlabelled.Name, unlabelled.Password });
            // An explicit "OTHER\ann" keeps OTHER as its domain instead of getting DOM.
            Assert.Equal("OTHER", Parse("OTHER\\ann:pw").Domain);
            // A value with no colon, or with an empty name before the colon, fails to parse and
            // gives null.
            Assert.Null(Parse("nopassword"));
            Assert.Null(Parse(":pw"));
        }

        private enum Shade { Light, Dark }

        /// <summary>
        /// Its only use is to give the reflected action descriptor one parameter of enum type; its
        /// body is never run for a result.
        /// </summary>
        private static void Paint(Shade shade)
        {
        }

        [Fact]
        public void AnEnumQueryParameterGivenTwiceBindsItsFirstValue()
        {
            // Paint is private and static, so both binding flags are needed or GetMethod returns
            // null.
            var method = typeof(PipelineRulesTests).GetMethod(nameof(Paint), BindingFlags.NonPublic | BindingFlags.Static);
            var parameter = new ReflectedHttpActionDescriptor(new HttpControllerDescriptor { Configuration = new HttpConfiguration() }, method).GetParameters()[0];
            var context = ActionContext(null);
            // shade is given twice. The first value, "dark", wins over "light", and its lowercase
            // spelling still binds to Shade.Dark.
            context.Request.RequestUri = new Uri("http://localhost/tasks?shade=dark&Shade=light");

            // Wait blocks until binding finishes, so ActionArguments is filled before the
            // assertion reads it.
            new EnumMatchAttribute().GetBinding(parameter).ExecuteBindingAsync(null, context, CancellationToken.None).Wait();

            Assert.Equal(Shade.Dark, context.ActionArguments["shade"]);
        }

        private class Answer : HttpMessageHandler
        {
            /// <summary>
            /// Answers OK to any request; getting its 200 back shows the authentication handler
            /// passed the request on.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) => Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK));
        }

        private class Resolver : System.Web.Http.Dependencies.IDependencyResolver
        {
            private readonly IDataContext _dataContext;
            public Resolver(IDataContext dataContext) { _dataContext = dataContext; }
            /// <summary>
            /// Only IDataContext resolves, to the Labels it was given; every other service comes
            /// back null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(IDataContext) ? _dataContext : null;
            public IEnumerable<object> GetServices(Type serviceType) => new object[0];
            /// <summary>
            /// The resolver returns itself as its own scope, so scoped lookups get the same data
            /// context.
            /// </summary>
            public System.Web.Http.Dependencies.IDependencyScope BeginScope() => this;
            public void Dispose() { }
        }

        [Fact]
        public void ARequestAlreadySignedInIsAuthenticatedAgainWithItsOwnIdentity()
        {
            var identity = new K2AuthenticationIdentity("K2", null, "bob", "pw");
            K2AuthenticationIdentity authenticated = null;
            var request = ActionContext(null).Request;
            // The principal already carries `identity`, which is what makes this request count as
            // signed in.
            request.SetRequestContext(new HttpRequestContext { Principal = new GenericPrincipal(identity, null) });
            var resolver = GlobalConfiguration.Configuration.DependencyResolver;
            // The assignment inside the comparison records the identity passed in and returns
            // true, because that identity is not null.
            GlobalConfiguration.Configuration.DependencyResolver = new Resolver(new Labels { OnAuthenticate = i => (authenticated = i) != null });
            try
            {
                // The invoker runs AuthenticationHandler first, then the inner Answer handler.
                var response = new HttpMessageInvoker(new Common.Security.AuthenticationHandler { InnerHandler = new Answer() }).SendAsync(request, CancellationToken.None).Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // It must be the same instance, so the handler re-authenticates with the
                // principal's own identity instead of building a new one.
                Assert.Same(identity, authenticated);
            }
            finally
            {
                // Restoring the resolver keeps the swapped one from leaking into other tests.
                GlobalConfiguration.Configuration.DependencyResolver = resolver;
            }
        }
    }
}

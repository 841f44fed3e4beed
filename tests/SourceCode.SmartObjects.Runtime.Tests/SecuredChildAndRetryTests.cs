/*
 * Tests two runtime pieces: DataAccessManager's search of a secured-children tree, and the
 * HttpClient extension that sends a request under a Polly policy. The HTTP test swaps in a handler
 * that fails the first send and echoes the request body on the second. A status check alone would
 * not prove that the content survived the retry, so the echoed body shows it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using SourceCode.SmartObjects.Runtime.Connector.Extensions;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess;
using Xunit;

namespace SourceCode.SmartObjects.Runtime.Tests
{
    /// <summary>
    /// The secured children tree of a row-level security policy, and the connector's HTTP sends
    /// under its retry policy.
    /// </summary>
    public class SecuredChildAndRetryTests
    {
        [Fact]
        public void ASecuredChildIsFoundInAnyBranchOfTheTree()
        {
            var order = new PolicyObject { SmartObjectGuid = Guid.NewGuid() };
            // The customer branch holds a nested child, so the search passes a node that has
            // children before it reaches the order at the top level.
            var customer = new PolicyObject { SmartObjectGuid = Guid.NewGuid(), ImmediateChildren = new List<PolicyObject> { new PolicyObject { SmartObjectGuid = Guid.NewGuid() } } };
            var children = new List<PolicyObject> { customer, order };

            // Assert.Same requires the very instance from the list, not an equal copy.
            Assert.Same(order, new DataAccessManager().GetSecuredObjectChild(order.SmartObjectGuid, children));
        }

        private sealed class FailOnceHandler : HttpMessageHandler
        {
            public int Calls;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The post-increment counts the failing call as well, so Calls is 1 after the
                // throw and 2 after the retry.
                if (Calls++ == 0)
                    throw new HttpRequestException("The connection was reset.");
                // The response body echoes the request body, so the test can see what content the
                // retried send carried.
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(request.Content.ReadAsStringAsync().Result) });
            }
        }

        [Fact]
        public void ARequestThatFailsOnceIsSentAgainWithItsContent()
        {
            var handler = new FailOnceHandler();
            // HttpRequestMessage can only be sent once, so passing the retry the same instance
            // shows how the extension resends it.
            using (var request = new HttpRequestMessage(HttpMethod.Put, "http://localhost/api/v1/scripts/a") { Content = new StringContent("script") })
            using (var response = new HttpClient(handler).ExecuteWithPolicyAsync(request, Policy.Handle<Exception>().RetryAsync(1), CancellationToken.None).Result)
            {
                // Two calls mean exactly one retry under RetryAsync(1).
                Assert.Equal(2, handler.Calls);
                Assert.Equal("script", response.Content.ReadAsStringAsync().Result);
            }
        }
    }
}

/*
 * Checks that HandleWebException handles a WebException with no response, as when a host name does
 * not resolve, by returning an error carrying the exception's own message.
 */
using System.Net;
using Xunit;

namespace SourceCode.Security.OAuth.Tests
{
    public class OAuthResourceTests
    {
        [Fact]
        public void AWebExceptionWithoutAResponseGivesAnErrorWithItsMessage()
        {
            OAuthError error = OAuthResource.HandleWebException(new WebException("The remote name could not be resolved"));

            Assert.Equal("The remote name could not be resolved", error.Message);
        }
    }
}

/*
 * Checks that the data configuration section turns a raised error text into an exception: the
 * first CSV field is a message key, matched whole against the factories registered in
 * configuration, and the parsed first record, key included, is the detail given to that factory.
 */
using System;
using SourceCode.Data.Configuration;
using Xunit;

namespace SourceCode.Data.Tests
{
    public class DataConfigurationSectionTests
    {
        [Fact]
        public void CreateException_UsesTheFactoryRegisteredForTheMessageKey_WithTheParsedCsvDetail()
        {
            var inner = new Exception("server");
            // The field "a,""b""" is one quoted field holding a,"b"; the trailing comma adds an
            // empty last field and the text after the line break is dropped.
            var created = DataConfigurationSection.Instance.CreateException(inner, "ORDER_LOCKED,42,\"a,\"\"b\"\"\",\r\nignored");

            Assert.IsType<InvalidOperationException>(created);
            Assert.Equal("ORDER_LOCKED|42|a,\"b\"|", created.Message);
            Assert.Same(inner, created.InnerException);

            // Only the whole key matches, not a prefix of it or a longer key.
            Assert.Null(DataConfigurationSection.Instance.CreateException(null, "ORDER,42"));
            Assert.Null(DataConfigurationSection.Instance.CreateException(null, "ORDER_LOCKED_TOO,42"));
        }
    }
}

/*
 * Checks the SQL text and parameter list that SqlCacheManager.GetIdentityQuery builds from a
 * property dictionary. It covers wildcard translation, custom properties, paging, and refusing
 * non-numeric IDs and type lists. The last test checks the rows CachedIdentityArrayValue produces
 * when a batch of identities is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Runtime.IdentityService;
using SourceCode.Hosting.Server.Interfaces;
using Xunit;

namespace SourceCode.Hosting.Tests.Identity
{
    /// <summary>
    /// What the cache sends to the host server database, up to the call.
    /// </summary>
    [Collection("IdentityService")]
    public class IdentityQueryTests
    {
        /// <summary>
        /// The table expression is passed in and appears after FROM exactly as given, trailing
        /// space included.
        /// </summary>
        private const string IdentityTable = "[Identity].[Identity] AS [I] ";

        [Fact]
        public void SearchFiltersByTypeAndCustomPropertyAndPassesTheValuesAsParameters()
        {
            // "*" wildcards become "%" in the parameter values. FQN is a known column, and
            // Department is treated as a custom property.
            var properties = new Dictionary<string, object> { { "FQN", @"K2:CORP\s*" }, { "Department", "Fin*" } };
            var parameters = new List<object>();

            string sql = SqlCacheManager.GetIdentityQuery(IdentityTable, properties, true, true, false, parameters, true);

            // The list holds name and value pairs in turn. The custom property is bound as
            // CustomProperty0 and compared against the XML properties column, never inlined.
            Assert.Equal(new object[] { "FQN", @"K2:CORP\s%", "CustomProperty0", "Fin%" }, parameters);
            Assert.Contains("FROM [Identity].[Identity] AS [I] CROSS APPLY I.Properties.nodes('/n:properties/n:item') AS Props(Prop)", sql);
            // The double space after [Enabled] = 1 is part of the generated text, and this
            // assertion depends on it.
            Assert.Contains("WHERE [Enabled] = 1  AND [FQN] LIKE @FQN AND ((Prop.value('@name','NVARCHAR(512)') = 'Department') AND (Prop.value('@value','NVARCHAR(512)') LIKE @CustomProperty0)) AND [Type] IN (1,3)", sql);
        }

        [Fact]
        public void WithResolvingOffOnlyResolvedRowsAreSearchedAndAadNamesMatchAnyProvider()
        {
            // The Name value gains a leading "%", so it matches any prefix. The label value is
            // bound unchanged.
            var properties = new Dictionary<string, object> { { "Name", "jdoe" }, { "Label", "AAD" }, { "RowCount", "50" }, { "PageNumber", "3" } };
            var parameters = new List<object>();

            string sql = SqlCacheManager.GetIdentityQuery(IdentityTable, properties, true, false, false, parameters, false);

            // A Resolved = "1" parameter is appended at the end, restricting the search to
            // resolved rows.
            Assert.Equal(new object[] { "Name", "%jdoe", "Label", "AAD", "Resolved", "1" }, parameters);
            Assert.Contains("[Resolved] = @Resolved", sql);
            // The offset is (PageNumber − 1) × RowCount: with page 3 and 50 rows, (3 − 1) × 50 =
            // 100.
            Assert.EndsWith("OFFSET 100 ROWS FETCH NEXT 50 ROWS ONLY;", sql);
        }

        [Fact]
        public void IdsAndTypeListsThatAreNotNumbersAreRejectedBeforeTheyReachTheQuery()
        {
            var parameters = new List<object>();

            // A non-numeric IdentityId fails parsing with FormatException instead of being placed
            // in the SQL.
            Assert.Throws<FormatException>(() => SqlCacheManager.GetIdentityQuery(IdentityTable, new Dictionary<string, object> { { "IdentityId", "1 OR 1=1" } }, true, false, false, parameters, true));
            // A non-numeric IdentityType list throws a plain Exception whose message starts
            // "Unable to resolve identity".
            Exception error = Assert.Throws<Exception>(() => SqlCacheManager.GetIdentityQuery(IdentityTable, new Dictionary<string, object> { { "IdentityType", "1) OR (1=1" } }, false, false, false, parameters, true));
            Assert.StartsWith("Unable to resolve identity", error.Message);
            // Neither rejected call left anything in the shared parameter list.
            Assert.Empty(parameters);
        }

        [Fact]
        public void BatchRowsCarryTheIdentityAndItsPropertiesAndAreUnresolvedWhenNoPropertyHasAValue()
        {
            IdentityTestService.Create();
            ICachedIdentity ann = IdentityTestService.User(@"K2:CORP\ann", "Email", "ann@corp");
            ICachedIdentity bob = IdentityTestService.User(@"K2:CORP\bob");
            ann.Resolved = bob.Resolved = true;

            var rows = new List<object[]>();
            // Each row array is cloned before it is kept, so the collected rows do not depend on
            // the enumerator's array after MoveNext.
            using (IEnumerator<object[]> row = new CachedIdentityArrayValue(new[] { ann, bob }).GetEnumerator())
            {
                while (row.MoveNext())
                    rows.Add((object[])row.Current.Clone());
            }

            // The first five columns are FQN, name without the label, label, type as a byte, and
            // the Resolved flag.
            Assert.Equal(new object[] { @"K2:CORP\ann", @"CORP\ann", "K2", (byte)IdentityType.User, true }, rows[0].Take(5));
            Assert.Contains("<item name=\"Email\" value=\"ann@corp\" />", (string)rows[0][5]);
            // Column 7 is the lifetime in seconds: 8 × 3600 = 28800, the user default from the
            // cache configuration.
            Assert.Equal(8 * 3600, rows[0][7]);
            Assert.Equal(true, rows[0][8]);
            // Column 8 is true for the user with an Email value and false for the user whose
            // properties have no value.
            Assert.Equal(false, rows[1][8]);
        }
    }
}

/*
 * Checks provider parts that need no connection: schema collections read from embedded metadata,
 * SOClientPermission's argument checks, copy and subset rules, and SOConnectionStringBuilder
 * dropping a removed keyword.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Permissions;
using SourceCode.Data.Schema;
using Xunit;

namespace SourceCode.Data.SmartObjectsClient.Tests
{
    /// <summary>The provider pieces that stand without a SmartObject server connection.</summary>
    public class ProviderTests
    {
        [Fact]
        public void SchemaFactory_ReturnsCollectionsFromEmbeddedMetadata()
        {
            DataTable collections = SOSchemaFactory.GetSchema("MetaDataCollections", null);
            Assert.Contains(collections.Rows.Cast<DataRow>(), r => (string)r["CollectionName"] == "DataTypes");

            DataTable types = SOSchemaFactory.GetSchema("DataTypes", null);
            // The row filter finds the Autonumber type; [0] throws if no such row exists.
            DataRow autoNumber = types.Select("TypeName = 'Autonumber'")[0];
            Assert.Equal((int)SODbType.Autonumber, autoNumber["ProviderDbType"]);
            Assert.Equal(true, autoNumber["IsAutoIncrement"]);
        }

        [Fact]
        public void SchemaFactory_RejectsUnknownCollectionsAndExtraRestrictions()
        {
            // Tables is not a supported collection, and DataTypes takes no restriction values, so
            // passing even one throws.
            Assert.Throws<NotSupportedException>(() => SOSchemaFactory.GetSchema("Tables", null));
            Assert.Throws<NotSupportedException>(() => SOSchemaFactory.GetSchema("DataTypes", new[] { "x" }));
        }

        [Fact]
        public void ClientPermission_ValidatesRestrictionsAndCopiesEntries()
        {
            var permission = new SOClientPermission(PermissionState.None);
            // An empty restrictions string is rejected as a null argument, and 7 is not a defined
            // KeyRestrictionBehavior member.
            Assert.Throws<ArgumentNullException>(() => permission.Add("Server=a;Port=5555", "", KeyRestrictionBehavior.AllowOnly));
            Assert.Throws<System.ComponentModel.InvalidEnumArgumentException>(() => permission.Add("Server=a;Port=5555", "UserID=;", (KeyRestrictionBehavior)7));

            permission.Add("Server=a;Port=5555", "UserID=;", KeyRestrictionBehavior.AllowOnly);
            var copy = (SOClientPermission)permission.Copy();
            // The copy holds the same entry, so it is a subset of the original but not of an empty
            // permission created with state None.
            Assert.True(copy.IsSubsetOf(permission));
            Assert.False(copy.IsSubsetOf(new SOClientPermission(PermissionState.None)));
        }

        [Fact]
        public void ConnectionStringBuilder_DropsARemovedCustomKeywordFromTheConnectionString()
        {
            var builder = new SOConnectionStringBuilder("Server=a;Port=5555;Timeout=30");

            // Remove returns true for a keyword that is present, and the rebuilt string no longer
            // names it in any casing.
            Assert.True(builder.Remove("Timeout"));
            Assert.DoesNotContain("Timeout", builder.ConnectionString, StringComparison.OrdinalIgnoreCase);
        }
    }
}

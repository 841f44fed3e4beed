/*
 * Tests the SQL Server provider on its own, through the shared SqlDataAccessProvider.Default: how
 * it builds connections and typed parameters, and how it converts values to and from their
 * database form, including type hints for null values. A private byte-backed enum shows how enums
 * are mapped in both directions.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using SourceCode.Data.Sql;
using Xunit;

namespace SourceCode.Data.Tests
{
    public class SqlDataAccessProviderTests
    {
        /// <summary>
        /// The byte underlying type lets the tests check that an enum is sent as its underlying
        /// type.
        /// </summary>
        private enum Priority : byte { Low = 1, High = 3 }

        private readonly SqlDataAccessProvider _provider = SqlDataAccessProvider.Default;

        [Fact]
        public void AcquireConnection_ForcesMultipleActiveResultSets()
        {
            // The input turns MultipleActiveResultSets off, yet the returned connection's string
            // has it on.
            using (var connection = _provider.AcquireConnection("Data Source=localhost;MultipleActiveResultSets=False"))
            {
                Assert.IsType<SqlConnection>(connection);
                Assert.True(new SqlConnectionStringBuilder(connection.ConnectionString).MultipleActiveResultSets);
            }
        }

        [Fact]
        public void CreateDbDataParameter_PrefixesTheNameAndMapsTheType()
        {
            // SQL Server has no unsigned 64-bit type, so UInt64 is sent as BigInt.
            var value = (SqlParameter)_provider.CreateDbDataParameter("Total", ReliableDbType.UInt64, null);
            Assert.Equal("@Total", value.ParameterName);
            Assert.Equal(SqlDbType.BigInt, value.SqlDbType);

            // For an Array the subtype name becomes the table type name of a structured parameter.
            var table = (SqlParameter)_provider.CreateDbDataParameter("Ids", ReliableDbType.Array, "[dbo].[IdTable]");
            Assert.Equal(SqlDbType.Structured, table.SqlDbType);
            Assert.Equal("[dbo].[IdTable]", table.TypeName);

            // A parameter of type DBNull alone is typed VarBinary.
            Assert.Equal(SqlDbType.VarBinary, ((SqlParameter)_provider.CreateDbDataParameter("Nothing", ReliableDbType.DBNull, null)).SqlDbType);
        }

        [Fact]
        public void CoerceToDbValue_ClassifiesValuesAndHints()
        {
            ReliableDbType type;
            string subtype;

            // An enum value is sent as its underlying value: Priority.High becomes (byte)3 with
            // type Byte.
            Assert.Equal((byte)3, _provider.CoerceToDbValue(Priority.High, null, out type, out subtype));
            Assert.Equal(ReliableDbType.Byte, type);

            // For null the type comes from the hint: int? gives Int32 and Guid? gives Guid, with
            // DBNull.Value as the value; with no hint the type is DBNull.
            Assert.Equal(DBNull.Value, _provider.CoerceToDbValue(null, typeof(int?), out type, out subtype));
            Assert.Equal(ReliableDbType.Int32, type);

            _provider.CoerceToDbValue(null, typeof(Guid?), out type, out subtype);
            Assert.Equal(ReliableDbType.Guid, type);

            _provider.CoerceToDbValue(new byte[] { 1 }, null, out type, out subtype);
            Assert.Equal(ReliableDbType.Binary, type);

            Assert.Equal(DBNull.Value, _provider.CoerceToDbValue(null, null, out type, out subtype));
            Assert.Equal(ReliableDbType.DBNull, type);
        }

        [Fact]
        public void CoerceFromDbValue_ConvertsDatabaseValues()
        {
            // SQL types are unwrapped and widened, so SqlInt32 42 becomes 42L; DBNull and
            // SqlInt32.Null both give default(T).
            Assert.Equal(42L, _provider.CoerceFromDbValue<long>(new SqlInt32(42)));
            Assert.Equal(0, _provider.CoerceFromDbValue<int>(DBNull.Value));
            Assert.Equal(0, _provider.CoerceFromDbValue<int>(SqlInt32.Null));
            Assert.Equal(1.5m, _provider.CoerceFromDbValue<decimal>("1.5"));
            // An enum is parsed from its name regardless of case ("high") or converted from its
            // underlying number ((byte)1 gives Low).
            Assert.Equal(Priority.High, _provider.CoerceFromDbValue<Priority>("high"));
            Assert.Equal(Priority.Low, _provider.CoerceFromDbValue<Priority>((byte)1));
            Assert.Throws<InvalidCastException>(() => _provider.CoerceFromDbValue<Guid>(12));
        }
    }
}

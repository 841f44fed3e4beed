/*
 * Checks custom values that set up a SqlParameter through IDbDataParameterSetup. An ID collection
 * goes out as an array parameter whose value is a data reader over one ID column. A DataTable
 * wrapped in DbArrayValue fills in decimal precision and takes its scale per CLR type. DbRefValue
 * becomes an input-output string parameter whose Result reads back the parameter's value, and it
 * must be given a DataAccessProvider before it can report its parameter type.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SourceCode.Data.DBCustomTypes;
using SourceCode.Data.Sql;
using Xunit;

namespace SourceCode.Data.Tests
{
    public class CustomTypeTests
    {
        [Fact]
        public void IdentityAndContainerIDsCollection_IsSentAsATableOfIds()
        {
            // Two IDs become two rows of the single ID column.
            IDbDataParameterSetup setup = new IdentityAndContainerIDsCollection(new[] { 7, 9 });
            setup.DataAccessProvider = SqlDataAccessProvider.Default;
            setup.GetParameterType(out ReliableDbType type, out string subtype);
            Assert.Equal(ReliableDbType.Array, type);
            Assert.Equal("[Authorization].[IdentityContainerIDsTable]", subtype);

            var parameter = new SqlParameter();
            setup.SetupParameter(parameter);
            // The parameter's value is a data reader over those rows.
            var reader = (IDataReader)parameter.Value;
            // Read throws InvalidOperationException until the reader has been reset.
            Assert.Throws<InvalidOperationException>(() => reader.Read());

            // The command resets the reader just before it sends the rows.
            reader.GetType().GetMethod("Reset").Invoke(reader, null);
            Assert.Equal("ID", reader.GetName(0));
            Assert.True(reader.Read());
            Assert.Equal(7, reader.GetInt32(0));
            Assert.True(reader.Read());
            Assert.Equal(9, reader.GetInt32(0));
            // After the two IDs the reader reports no more rows.
            Assert.False(reader.Read());
        }

        [Fact]
        public void DbArrayValue_FromTable_FillsDefaultPrecisionAndScale()
        {
            var table = new DataTable();
            table.Columns.Add("Amount", typeof(decimal));
            table.Rows.Add(1.25m);

            var value = DbArrayValue.FromTable("[dbo].[Amounts]", table);
            // Scale is set per CLR type, and precision is left unset.
            value.SetScale(typeof(decimal), 4);
            IDbDataParameterSetup setup = value;
            var parameter = new SqlParameter();
            setup.SetupParameter(parameter);

            var schema = ((IDataReader)parameter.Value).GetSchemaTable();
            // The unset precision defaults to 38, and the scale is the 4 set above.
            Assert.Equal(38, Convert.ToInt32(schema.Rows[0]["NumericPrecision"]));
            Assert.Equal(4, Convert.ToInt32(schema.Rows[0]["NumericScale"]));
            // The value enumerates its rows as object arrays, one per row.
            Assert.Equal(new object[] { 1.25m }, value.Single());
            // A null table gives null, and an empty type name throws.
            Assert.Null(DbArrayValue.FromTable("[dbo].[Amounts]", null));
            Assert.Throws<ArgumentNullException>(() => DbArrayValue.FromTable("", table));
        }

        [Fact]
        public void DbRefValue_SetsUpAnInOutParameterAndReadsItsResult()
        {
            var value = DbRefValue.Create("start");
            IDbDataParameterSetup setup = value;
            // Without a provider the parameter type cannot be resolved.
            Assert.Throws<InvalidOperationException>(() => setup.GetParameterType(out _, out _));

            setup.DataAccessProvider = SqlDataAccessProvider.Default;
            setup.GetParameterType(out ReliableDbType type, out string subtype);
            var parameter = new SqlParameter();
            setup.SetupParameter(parameter);
            Assert.Equal(ReliableDbType.String, type);
            Assert.Equal(ParameterDirection.InputOutput, parameter.Direction);
            // A size of -1 leaves the string's length unbounded.
            Assert.Equal(-1, parameter.Size);

            parameter.Value = "changed by the procedure";
            // Result reads the parameter's current value, so it sees whatever was written back
            // after execution.
            Assert.Equal("changed by the procedure", value.Result);
        }
    }
}

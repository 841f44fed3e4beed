/*
 * Checks the DataUtil table helpers and StrUtils string helpers used by the SmartObject query
 * parser. Table builds small two-column tables that feed the cross join, left join and union-all
 * tests, which check row counts, row order and how clashing column names are renamed.
 * SetColumnNames turns captions into unique column names. The StrUtils cases cover identifier
 * quoting, quote removal with escape collapsing, and token recognition for GUIDs and identifiers.
 */
using System;
using System.Data;
using SourceCode.Common.Utils;
using SourceCode.Data.Common;
using Xunit;

namespace SourceCode.Data.SmartObjectsClient.Tests
{
    /// <summary>The helpers the SmartObject query parser combines results and names with.</summary>
    public class QueryHelperTests
    {
        /// <summary>
        /// rows alternates key and value, so (1, "Ann", 2, "Bob") gives two rows; an odd count
        /// throws on the missing value.
        /// </summary>
        private static DataTable Table(string name, string keyColumn, string valueColumn, params object[] rows)
        {
            var table = new DataTable(name);
            table.Columns.Add(keyColumn, typeof(int));
            table.Columns.Add(valueColumn, typeof(string));
            for (int i = 0; i < rows.Length; i += 2)
                table.Rows.Add(rows[i], rows[i + 1]);
            return table;
        }

        [Fact]
        public void CrossJoin_PairsEveryRowAndPrefixesClashingColumns()
        {
            var customers = Table("Customers", "Id", "Name", 1, "Ann", 2, "Bob");
            var orders = Table("Orders", "Id", "Item", 10, "Pen", 11, "Ink", 12, "Cap");

            DataTable result = DataUtil.CrossJoin(customers, orders);

            // Every pairing is kept: 2 customers times 3 orders gives 6 rows.
            Assert.Equal(6, result.Rows.Count);
            // The second Id clashes with the first, so it is renamed with its table name as a
            // prefix; Item keeps its own name.
            Assert.Equal(new[] { "Id", "Name", "Orders_Id", "Item" }, new[] { result.Columns[0].ColumnName, result.Columns[1].ColumnName, result.Columns[2].ColumnName, result.Columns[3].ColumnName });
            // The first table is walked outermost, so the last row pairs Bob with Cap.
            Assert.Equal(new object[] { 2, "Bob", 12, "Cap" }, result.Rows[5].ItemArray);
        }

        [Fact]
        public void LeftJoin_KeepsUnmatchedAndNullKeyedRowsPadded()
        {
            var customers = Table("Customers", "Id", "Name", 1, "Ann", 2, "Bob", DBNull.Value, "Nobody");
            var orders = Table("Orders", "Id", "Item", 1, "Pen", 1, "Ink", DBNull.Value, "Lost");

            // Joins on Id, and null keys never match each other.
            DataTable result = DataUtil.LeftJoin(customers, orders, "Id");

            // Ann twice (two orders), Bob and the null-keyed row once each with empty order columns.
            Assert.Equal(4, result.Rows.Count);
            // Ann's two orders follow each other in the order of the second table.
            Assert.Equal("Ink", result.Rows[1]["Item"]);
            Assert.Equal("Bob", result.Rows[2]["Name"]);
            Assert.Equal(DBNull.Value, result.Rows[2]["Item"]);
            // The null-keyed customer is not paired with the null-keyed order, so its order
            // columns stay empty.
            Assert.Equal(DBNull.Value, result.Rows[3]["Orders_Id"]);
            // Without a key column name the join throws.
            Assert.Throws<ArgumentNullException>(() => DataUtil.LeftJoin(customers, orders));
        }

        [Fact]
        public void UnionAll_AppendsSecondTableRowsUnderFirstSchema()
        {
            var first = Table("A", "Id", "Name", 1, "Ann");
            var second = Table("B", "Key", "Label", 1, "Ann", 2, "Bob");

            DataTable result = DataUtil.UnionAll(first, second);

            // Columns are matched by position, so the Key and Label rows land under Id and Name,
            // and the duplicate Ann row is kept.
            Assert.Equal(3, result.Rows.Count);
            Assert.Equal("Name", result.Columns[1].ColumnName);
            Assert.Equal("Bob", result.Rows[2]["Name"]);
        }

        [Fact]
        public void SetColumnNames_NamesBlankAndDuplicateCaptions()
        {
            var table = new DataTable();
            table.Columns.Add("a").Caption = "Name";
            table.Columns.Add("b").Caption = "";
            table.Columns.Add("c").Caption = "Name";
            table.Columns.Add("d").Caption = "";

            DataUtil.SetColumnNames(table);

            Assert.Equal("Name", table.Columns[0].ColumnName);
            // Blank captions are numbered on their own counter, Column1 and then Column2.
            Assert.Equal("Column1", table.Columns[1].ColumnName);
            // A repeated caption gets the next number, so the second Name becomes Name1.
            Assert.Equal("Name1", table.Columns[2].ColumnName);
            Assert.Equal("Column2", table.Columns[3].ColumnName);
        }

        [Fact]
        public void SetColumnNames_SwapsTheNamesOfTwoColumnsWhoseCaptionsAreExchanged()
        {
            var table = new DataTable();
            table.Columns.Add("Name").Caption = "Title";
            table.Columns.Add("Title").Caption = "Name";

            DataUtil.SetColumnNames(table);

            // The names are exchanged even though each new name is the other column's current one,
            // which a rename done one column at a time would reject as a duplicate.
            Assert.Equal("Title", table.Columns[0].ColumnName);
            Assert.Equal("Name", table.Columns[1].ColumnName);
        }

        [Fact]
        public void GetValidIdentifier_QuotesOnlyWhatIsNotAPlainIdentifier()
        {
            Assert.Equal("Customer", StrUtils.GetValidIdentifier("Customer", null));
            // A space forces brackets.
            Assert.Equal("[Customer Order]", StrUtils.GetValidIdentifier("Customer Order", null));
            // A second part is joined with a dot and the whole result is quoted.
            Assert.Equal("[Customer.List]", StrUtils.GetValidIdentifier("Customer", "List"));
            // The third argument chooses the quote character.
            Assert.Equal("\"Customer Order\"", StrUtils.GetValidIdentifier("Customer Order", null, '"'));
            // An empty first part yields null.
            Assert.Null(StrUtils.GetValidIdentifier("", "List"));
        }

        [Fact]
        public void RemoveQuotes_StripsOneLayerAndCollapsesItsEscapes()
        {
            // Inside the quotes a doubled closing character stands for one character, so "]]"
            // becomes "]" and "''" becomes "'".
            Assert.Equal("a]b", StrUtils.RemoveQuotes("[a]]b]"));
            Assert.Equal("it's", StrUtils.RemoveQuotes("'it''s'"));
            Assert.Equal("say \"hi\"", StrUtils.RemoveQuotes("\"say \"\"hi\"\"\""));
            // An unescaped closing bracket inside is not a bracketed name, so nothing is removed.
            Assert.Equal("[a]b]", StrUtils.RemoveQuotes("[a]b]"));
            // A lone quote character is not a quoted string, so its type is None.
            Assert.Equal(StrUtils.QuoteType.None, StrUtils.GetQuoteType("'"));
        }

        [Fact]
        public void TokenTests_RecogniseGuidsNumbersAndIdentifiers()
        {
            // A full braced GUID passes; a fragment does not.
            Assert.True(StrUtils.IsGuid("{3F2504E0-4F89-11D3-9A0C-0305E82C3301}"));
            Assert.False(StrUtils.IsGuid("3F2504E0-4F89"));
            // A bracketed name containing a space counts as an identifier, but a name starting
            // with a digit does not.
            Assert.True(StrUtils.IsIdentifier("[Order Lines]"));
            Assert.False(StrUtils.IsIdentifier("1st"));
        }
    }
}

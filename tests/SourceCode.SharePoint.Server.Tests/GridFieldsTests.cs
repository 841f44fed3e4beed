/*
 * Tests K2GridView quick search, which turns search text into OR/Like filter clauses and marks the
 * match in label cells. Also tests K2SPGridView, which builds grid columns from view column
 * definitions in Position order.
 */
using System.Collections;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using SourceCode.SharePoint.Filter;
using SourceCode.SharePoint.WebControls;
using SourceCode.SharePoint.WebPartPages;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class GridFieldsTests
    {
        /// <summary>
        /// Two quick-searchable label columns. Priority is typed Int32, so only search text that
        /// converts to an integer is applied to it.
        /// </summary>
        private static K2GridView TaskGrid()
        {
            var grid = new K2GridView { ID = "grid", AutoGenerateColumns = false };
            grid.Columns.Add(new K2LabelField { DataField = "Folio", HeaderText = "Folio", AllowQuickSearch = true });
            grid.Columns.Add(new K2LabelField { DataField = "Priority", HeaderText = "Priority", AllowQuickSearch = true, DBType = DbType.Int32 });
            return grid;
        }

        [Fact]
        public void QuickSearchAddsAnOrClauseForEachColumnTheTextConvertsTo()
        {
            K2GridView grid = TaskGrid();
            grid.PageSize = 20;
            grid.PageIndex = 2;

            // Searches add up. "12" converts to Int32 and gives clauses for both columns, while
            // "Order" does not convert and gives only a Folio clause.
            grid.Search("12");
            grid.Search("Order");

            // The filter's PageIndex holds the row offset PageSize times PageIndex, here 20 × 2 =
            // 40.
            Assert.Equal(40, grid.Filter.PageIndex);
            Assert.Equal(new[] { "Folio:12", "Priority:12", "Folio:Order" },
                grid.Filter.Where.Select(w => w.ColumnName + ":" + w.Value).ToArray());
            Assert.All(grid.Filter.Where, w => Assert.Equal(RegularFilter.FilterCondition.OR, w.Condition));
            Assert.All(grid.Filter.Where, w => Assert.Equal(Comparison.Like, w.Comparison));
        }

        [Fact]
        public void LabelCellsShowTheirFieldWithTheSearchTextMarked()
        {
            K2GridView grid = TaskGrid();
            var table = new DataTable();
            table.Columns.Add("Folio");
            table.Columns.Add("Priority", typeof(int));
            // The angle brackets check that the cell text is HTML-encoded before the match is
            // marked.
            table.Rows.Add("Order <12>", 1);
            grid.Search("12");

            grid.DataSource = table;
            grid.DataBind();

            var label = (Label)grid.Rows[0].Cells[0].Controls[0];
            // The text is HTML-encoded and the matching "12" is wrapped in <b>: "Order <12>"
            // becomes "Order &lt;<b>12</b>&gt;".
            Assert.Equal("Order &lt;<b>12</b>&gt;", label.Text);
        }

        [Fact]
        public void ViewColumnsJoinTheGridInPositionOrderAsTheirKind()
        {
            var grid = new K2SPGridView();
            // The columns are given out of order, so the result shows they are sorted by Position.
            grid.AddColumnsToGrid(new ArrayList
            {
                new CheckBoxColumn { DataField = "Done", Position = 2, Type = ColumnType.CheckBoxField },
                new Column { DataField = "Folio", HeaderText = "Folio", Position = 1, Type = ColumnType.BoundField },
                new ExpansionColumn { DataField = "Parent", Position = 3, Type = ColumnType.ExpansionField }
            });

            // By Position: Folio (1) becomes a BoundField, Done (2) a hidden column, and Parent
            // (3) an ExpansionTemplateField.
            Assert.IsType<BoundField>(grid.Columns[0]);
            Assert.False(grid.Columns[1].Visible);
            Assert.IsType<ExpansionTemplateField>(grid.Columns[2]);
        }
    }
}

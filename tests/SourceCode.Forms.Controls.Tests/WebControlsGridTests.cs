/*
 * Tests the web controls grid by building it in code the way page markup declares it, rendering it
 * to a string and searching the HTML with substrings and regular expressions. TwoColumnGrid gives
 * each test the same two half-width columns, the second right-aligned, and tests add styles,
 * summary items or aggregation rows before rendering. Two tests check helper classes directly: the
 * self-closing element and the aggregation row collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI;
using SourceCode.Forms.Web.Controls;
using Xunit;

namespace SourceCode.Forms.Controls.Tests
{
    /// <summary>
    /// The forms web controls' grid (292) built from its columns, styles, summary and aggregation rows, as a page
    /// declares them, and rendered.
    /// </summary>
    public class WebControlsGridTests
    {
        private static string Render(Control control)
        {
            using (StringWriter text = new StringWriter())
            using (HtmlTextWriter writer = new HtmlTextWriter(text))
            {
                control.RenderControl(writer);
                writer.Flush();
                return text.ToString();
            }
        }

        /// <summary>
        /// Two columns, each given as three strings ending in a 50% width; only the Age column is
        /// right-aligned.
        /// </summary>
        private static Grid TwoColumnGrid()
        {
            Grid grid = new Grid { ID = "G1" };
            grid.Columns.Add(new GridColumn("Name", "name", "50%"));
            grid.Columns.Add(new GridColumn("Age", "age", "50%") { Align = GridColumn.Alignment.right });
            return grid;
        }

        [Fact]
        public void ColumnsRenderAsSelfClosingColElements()
        {
            string html = Render(TwoColumnGrid());

            // The pattern matches a col tag closed with "/>"; two columns must give exactly two,
            // and no closing col tag may appear.
            Assert.Equal(2, Regex.Matches(html, "<col [^>]*/>").Count);
            Assert.DoesNotContain("</col>", html);
        }

        [Fact]
        public void SelfClosingControlRefusesContent()
        {
            HtmlGenericSelfClosingControl col = new HtmlGenericSelfClosingControl("col");

            // Setting content on a self-closing element throws NotSupportedException, and
            // InnerHtml stays empty afterwards.
            Assert.Throws<NotSupportedException>(() => col.InnerHtml = "x");
            Assert.Throws<NotSupportedException>(() => col.InnerText = "x");
            Assert.Equal(string.Empty, col.InnerHtml);
        }

        [Fact]
        public void HeadingStylesAreCleanedWhileDisplayStylesPassUnchanged()
        {
            Grid grid = TwoColumnGrid();
            GridStyle first = new GridStyle();
            // The heading value carries its own trailing semicolon, which rendering must not
            // double; spaces are stripped before searching so the writer's spacing does not
            // matter.
            first.HeadingCell[HtmlTextWriterStyle.Color] = "red;";
            first.HeadingCell["text-align"] = "center";
            first.DisplayCell["font-weight"] = "bold";
            // Two styles for two columns; the second style is empty.
            grid.GridStyles = new List<GridStyle> { first, new GridStyle() };

            string html = Render(grid);

            Assert.Contains("color:red;", html.Replace(" ", string.Empty));
            Assert.DoesNotContain("red;;", html);
            Assert.Contains("font-weight:bold", html.Replace(" ", string.Empty));
        }

        [Fact]
        public void StylesThatDoNotMatchTheColumnsAreIgnored()
        {
            Grid grid = TwoColumnGrid();
            GridStyle only = new GridStyle();
            only.DisplayCell["font-weight"] = "bold";
            grid.GridStyles = new List<GridStyle> { only };

            // One style for two columns does not match them, so nothing from it is written.
            Assert.DoesNotContain("font-weight", Render(grid));
        }

        [Fact]
        public void SummaryCellsAreLeftAlignedUnlessTheirColumnSaysOtherwise()
        {
            Grid grid = TwoColumnGrid();
            // The first item column keeps its default alignment and the second sets none; only the
            // first may render text-align:left.
            SummaryItem item = new SummaryItem();
            item.Columns.Add(new ItemColumn());
            item.Columns.Add(new ItemColumn { Align = ItemColumn.Alignment.none });
            grid.Summary.Add(item);

            string html = Render(grid);
            // The count runs from the summary row to its first closing tr, so text-align in other
            // rows is not counted.
            int summary = html.IndexOf("grid-summary-row", StringComparison.Ordinal);

            Assert.True(summary > 0);
            string row = html.Substring(summary);
            Assert.Equal(1, Regex.Matches(row.Substring(0, row.IndexOf("</tr>", StringComparison.Ordinal)), "text-align:left").Count);
        }

        [Fact]
        public void AggregationRowsAreShownInTypeOrderWithTheirLabels()
        {
            Grid grid = TwoColumnGrid();
            // Rows are added as Max, Count, Sum but must render as count, sum, maximum; the HTML
            // is passed as the failure message to show the actual order.
            grid.Aggregation.Add(new AggregationRow(AggregationRow.AggregationTypes.Max));
            grid.Aggregation.Add(new AggregationRow(AggregationRow.AggregationTypes.Count));
            grid.Aggregation.Add(new AggregationRow(AggregationRow.AggregationTypes.Sum));

            string html = Render(grid);

            int count = html.IndexOf("aggregation-count", StringComparison.Ordinal);
            int sum = html.IndexOf("aggregation-summary", StringComparison.Ordinal);
            int max = html.IndexOf("aggregation-maximum", StringComparison.Ordinal);
            Assert.True(count > 0 && count < sum && sum < max, html);
            // Aggregation rows turn on the row numbering class even though RowNumbering is never
            // set.
            Assert.Contains("with-rownumbering", html);
        }

        [Fact]
        public void RemovingAnAggregationRowThatIsNotThereFails()
        {
            AggregationRowCollection rows = new AggregationRowCollection();
            rows.Add(new AggregationRow());

            // Removing a second new row, not the one added, throws ArgumentException; adding null
            // throws ArgumentNullException.
            Assert.Throws<ArgumentException>(() => rows.Remove(new AggregationRow()));
            Assert.Throws<ArgumentNullException>(() => rows.Add(null));
        }
    }
}

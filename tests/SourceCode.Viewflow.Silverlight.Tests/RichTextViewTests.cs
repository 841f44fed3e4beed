/*
 * Tests the rich text view side: line breaking by measured width, how change notifications reach
 * the paragraph and the document, and how CellGrid places cells that span rows or columns. Layout
 * needs WPF text measuring, so that test runs on its own single-threaded-apartment thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;

namespace SourceCode.Viewflow.Silverlight.Tests
{
    public class RichTextViewTests
    {
        [Fact(Skip = "Measures text with WPF, which does not run under Mono (BUILD.md); runs where WPF does.")]
        public void ParagraphIsLaidOutIntoLinesThatFitTheWidth()
        {
            // WPF elements need a single-threaded apartment.
            Exception failure = null;
            // An assertion thrown on this thread would not fail the test, so the exception is kept
            // and checked after Join.
            var thread = new Thread(() =>
            {
                try
                {
                    var document = new C1Document();
                    var paragraph = new C1Paragraph();
                    var run = new C1Run();
                    paragraph.Children.Add(run);
                    run.Insert(0, "one two three four five");
                    document.Children.Add(paragraph);

                    var manager = new ViewManager(document, new Canvas(), 4);
                    // Measures "one two "; the available width is one unit more, so that text just
                    // fits on a line.
                    float width = TextHelper.Measure(run, 0, "one two ".Length);
                    manager.AvailableSize = new Sizef(width + 1, float.PositiveInfinity);

                    List<Line> lines = manager.GetView(paragraph).Lines;
                    // Each line's text is cut from the run between its start and end offsets.
                    Assert.Equal(new[] { "one two ", "three four ", "five" }, lines.Select(l => run.Text.Substring(l.Start.Offset, l.End.Offset - l.Start.Offset)));
                    Assert.All(lines, l => Assert.True(l.Width <= width + 1));
                    // The second line starts no higher than the bottom of the first.
                    Assert.True(lines[1].RelativeTop >= lines[0].Height);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            Assert.Null(failure);
        }

        [Fact]
        public void ChangeReachesTheViewsOfTheElementsAroundItWithWhatItAdded()
        {
            // The paragraph's flow view reflows from what its TextChanging hears once the change
            // is done; the view manager drops views from what the document's hears.
            var document = new C1Document();
            var paragraph = new C1Paragraph();
            document.Children.Add(paragraph);
            var run = new C1Run();
            paragraph.Children.Add(run);
            run.Insert(0, "abc");
            // The pointer sits after "b", at offset 2.
            var afterB = new C1TextPointer(run, 2);

            List<C1TextElement> added = null;
            C1TextPointer moved = null;
            int documentHeard = 0;
            // OnChanged defers the reads until the change is done; Fix maps the old pointer to its
            // place in the changed text.
            paragraph.TextChanging += (s, e) => e.OnChanged(() => { added = e.NewElements; moved = e.Fix(afterB); });
            document.TextChanging += (s, e) => documentHeard++;

            run.Insert(1, "xx");
            Assert.Empty(added);
            // Inserting "xx" at 1 gives "axxbc", moving the pointer from 2 to 4; plain text adds
            // no elements, so the list is empty.
            Assert.Equal(new C1TextPointer(run, 4), moved);

            var span = new C1Span();
            span.Inlines.Add(new C1Run());
            paragraph.Children.Add(span);
            // Adding the span reports the span first, then its run.
            Assert.Equal(new C1TextElement[] { span, span.Inlines[0] }, added);
            // The document heard both the insert and the span addition made inside its paragraph.
            Assert.Equal(2, documentHeard);
        }

        [Fact]
        public void TableCellsTakeTheSlotsTheySpan()
        {
            var table = new C1Table();
            // First row: one cell spanning two rows and one spanning two columns.
            C1TableCell spansRows = new C1TableCell { RowSpan = 2 }, spansColumns = new C1TableCell { ColumnSpan = 2 };
            C1TableCell left = new C1TableCell(), right = new C1TableCell();
            var first = new C1TableRow();
            first.Children.Add(spansRows);
            first.Children.Add(spansColumns);
            var second = new C1TableRow();
            second.Children.Add(left);
            second.Children.Add(right);
            table.Children.Add(first);
            table.Children.Add(second);
            var stray = new C1Paragraph();
            table.Children.Add(stray);

            var grid = new CellGrid(table);

            Assert.Equal(2, grid.RowCount);
            // Row 0 holds 1 + 2 columns; in row 1 the row-spanning cell keeps column 0, so left
            // and right move to columns 1 and 2.
            Assert.Equal(3, grid.ColumnCount);
            Assert.Equal(new[] { spansRows, spansColumns, spansColumns }, Enumerable.Range(0, 3).Select(c => grid[0, c]));
            Assert.Equal(new[] { spansRows, left, right }, Enumerable.Range(0, 3).Select(c => grid[1, c]));
            Assert.Null(grid[2, 0]);
            // Positions outside the grid return null instead of throwing.
            Assert.Null(grid[0, -1]);
            Assert.Equal(new[] { spansColumns }, grid.ColSpanCells);
            // A paragraph directly inside the table is not a row, so it is listed as ignored.
            Assert.Equal(new C1TextElement[] { stray }, grid.IgnoredElements);
        }
    }
}

/*
 * Exercises several small utilities. One group repairs a grid layout whose rows lack cells. Others
 * compute the day a fixed-date time-zone rule falls on, build numbered templates from contexts,
 * collect text keys with an expression visitor, parse an enum name that aliases another value, and
 * check that serialising an item to JSON leaves nothing behind. Each test builds its input
 * directly, makes one call and checks the result.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities.Translation;
using Xunit;
using AuthoringTableLayout = SourceCode.Forms.Utilities.TableLayout.Authoring.TableLayout;

namespace SourceCode.Forms.Utilities.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void FixDirtyDataInLayout_RowMissingACell_GetsTheCellBack()
        {
            var grid = new GridLayout(2, 2);
            // Row 1 of the 2 by 2 grid is left with one cell while the grid keeps two columns. The
            // repair must give the row its cell back without adding a column.
            grid.Rows[1].Cells.RemoveAt(1);

            AuthoringTableLayout.FixDirtyDataInLayout(grid);

            Assert.Equal(2, grid.Rows[1].Cells.Count);
            Assert.Equal(2, grid.Columns.Count);
        }

        [Fact]
        public void FixDirtyDataInLayout_CellSpanningTheRow_IsLeftAsItIs()
        {
            var grid = new GridLayout(2, 2);
            grid.Rows[0].Cells.RemoveAt(1);
            // The first row's single cell spans both columns, so the row already covers its width.
            // The repair must not add a cell, and the table array generated afterwards must no
            // longer read as dirty.
            grid.Rows[0].Cells[0].ColumnSpan = 2;

            AuthoringTableLayout.FixDirtyDataInLayout(grid);

            Assert.Single(grid.Rows[0].Cells);
            Assert.False(AuthoringTableLayout.IsTableLayoutDirty(AuthoringTableLayout.GenerateTableArray(grid), grid));
        }

        [Fact]
        public void FixDirtyDataInLayout_RowWithNoCells_GetsItsCells()
        {
            // Two cells are expected after the repair, which matches the first constructor
            // argument as the column count and the second as the row count.
            var grid = new GridLayout(2, 3);
            grid.Rows[1].Cells.Clear();

            AuthoringTableLayout.FixDirtyDataInLayout(grid);

            Assert.Equal(2, grid.Rows[1].Cells.Count);
        }

        [Fact]
        public void GetTransitionDateTime_FixedDateRule_FallsOnItsDay()
        {
            // The rule fires at 02:00 on 15 March; only the time of day is taken from the DateTime
            // passed in, so year 1 serves. The helper's result is expected in year 1 as well.
            var transition = TimeZoneInfo.TransitionTime.CreateFixedDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 15);

            Assert.Equal(new DateTime(1, 3, 15, 2, 0, 0), TimeZoneHelper.GetTransitionDateTime(transition));
        }

        [Fact]
        public void TemplateBuilder_ValuesAndContexts_BecomeANumberedTemplate()
        {
            var templates = new TemplateBuilderCollection();
            templates.StartContext(new ValueExpression("Hi"));
            templates.Current.AddValue("Hi ");
            templates.Current.AddContext("Name");
            templates.Current.AddValue("!");
            // This context holds a value, a context reference and another value. The reference
            // becomes the numbered placeholder "[{0}]" in the template, and the description maps
            // that placeholder to the context name "Name".
            templates.StopContext();

            // A context with values only is dropped when it stops.
            templates.StartContext(new ValueExpression("plain"));
            templates.Current.AddValue("plain");
            templates.StopContext();

            // Only the first context survives its stop, so the collection holds exactly one
            // template.
            TemplateBuilder template = Assert.Single(templates.Collection);
            Assert.Equal("Hi [{0}]!", template.TemplateValue.ToString());
            Assert.Equal("[{0}]: Name", template.TemplateDescription.ToString().Trim());
        }

        [Fact]
        public void ExpressionVisitor_TextValue_IsCollectedAsAKey()
        {
            string key = null;
            // The visitor hands each text key it finds to the callback, which stores it here.
            var visitor = new ExpressionVisitor(k => key = k);

            // Visiting a value expression reports its text and returns false. The property
            // expression is only checked for its true result.
            Assert.False(visitor.Visit(new ValueExpression("Hello")));
            Assert.Equal("Hello", key);
            Assert.True(visitor.Visit(new PropertyExpression(PropertyExpressionSourceType.Control, "x", ExpressionType.Text)));
        }

        /// <summary>
        /// Little is declared equal to Small, so both names share the value 0, and parsing the
        /// alias must give that value.
        /// </summary>
        private enum Size { Small, Little = Small, Large }

        [Fact]
        public void EnumParser_EnumWithTwoNamesForOneValue_ParsesTheSecondName()
        {
            Assert.Equal(Size.Small, EnumParser<Size>.Parse("Little"));
        }

        [Fact]
        public void ToJson_CalledTwice_ListsEachChildOnce()
        {
            var form = new Item(Guid.Empty, 0, "Order", null, null, null, ItemType.Form, null);
            form.Items.Add(new Item(Guid.Empty, 0, "Employee", null, null, null, ItemType.View, null));

            // The second call must produce the same text, so the first call must not change the
            // item or make its child appear twice.
            string first = form.ToJson();

            Assert.Equal(first, form.ToJson());
        }
    }
}

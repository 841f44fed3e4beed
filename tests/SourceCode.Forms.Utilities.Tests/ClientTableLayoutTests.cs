/*
 * Tests the client-model TableLayout repairs against grid views whose rows and columns disagree.
 * GetView has the forms client read a view from a byte stream built in the same order the client
 * parses it. Each row's cell count comes from the caller, and the column count is fixed at two.
 * The tests then run FixDirtyGridLayouts or FixDirtyDataInLayout on the parsed grid and check the
 * row and column counts afterwards.
 */
using System;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Client;
using SourceCode.Serialization;
using Xunit;
using ClientTableLayout = SourceCode.Forms.Utilities.TableLayout.Client.TableLayout;

namespace SourceCode.Forms.Utilities.Tests
{
    /// <summary>
    /// The client-model table layout repair, on a view the forms client reads from a stand-in
    /// host server.
    /// </summary>
    public class ClientTableLayoutTests
    {
        /// <summary>
        /// A view whose canvas is a grid of two columns, with the given number of cells per row.
        /// </summary>
        private static View GetView(params int[] cellsPerRow)
        {
            Guid guid = Guid.NewGuid();
            // Every server call except the theme and control-type lookups gets the same view
            // record, so client.GetView reads the view built below.
            FormsClient client = FakeHostServer.Connect<FormsClient>((method, args) =>
            {
                // An Int32 of 0 answers these lookups with empty lists, so the client loads no
                // themes or control types.
                if (method == "GetThemesAx" || method == "GetControlTypes")
                    return FakeHostServer.Answer(ax => ax.AddInt32(0));

                return FakeHostServer.Answer(ax =>
                {
                    // The view's own guid is written first, and client.GetView is later asked for
                    // that same guid.
                    ax.AddGuid(guid);
                    ax.AddString("Leave Item");
                    ax.AddString("Leave Item");
                    ax.AddString("");
                    ax.AddInt32((int)ViewType.Capture);
                    ax.AddString("K2:Admin");
                    ax.AddDateTime(DateTime.UtcNow);
                    ax.AddString("K2:Admin");
                    ax.AddDateTime(DateTime.UtcNow);
                    ax.AddInt32(0);
                    ax.AddInt32(1);
                    ax.AddBool(false);
                    ax.AddInt32(1);
                    // No settings, sources, expressions or controls.
                    for (int i = 0; i < 4; i++)
                        ax.AddBool(false);
                    // The canvas: a grid layout.
                    ax.AddBool(true);
                    // The 2 written below is the grid's column count, followed by one guid per
                    // column. Every row built here is therefore measured against two columns.
                    ax.AddBool(true);
                    ax.AddInt32((int)LayoutType.Grid);
                    ax.AddBool(true);
                    ax.AddInt32(2);
                    ax.AddGuid(Guid.NewGuid());
                    ax.AddGuid(Guid.NewGuid());
                    ax.AddBool(true);
                    // The row count comes from the number of arguments: GetView(2, 0, 2) gives
                    // three rows, the middle one with no cells.
                    ax.AddInt32(cellsPerRow.Length);
                    foreach (int cells in cellsPerRow)
                    {
                        ax.AddGuid(Guid.NewGuid());
                        ax.AddBool(true);
                        ax.AddInt32(cells);
                        for (int c = 0; c < cells; c++)
                        {
                            // Each cell is a guid, two Int32 values of 1 and a false flag. Cells
                            // differ only by guid, so the repairs are tested on count alone.
                            ax.AddGuid(Guid.NewGuid());
                            ax.AddInt32(1);
                            ax.AddInt32(1);
                            ax.AddBool(false);
                        }
                    }
                    // No events, validation groups or parameters.
                    for (int i = 0; i < 4; i++)
                        ax.AddBool(false);
                });
            }, out FakeHostServer server);

            return client.GetView(guid);
        }

        [Fact]
        public void FixDirtyGridLayouts_ViewRowMissingACell_GetsTheCellBack()
        {
            // The second row has one cell against two columns. The fix should pad it, not drop a
            // column.
            View view = GetView(2, 1);
            var grid = (GridLayout)view.Canvas.Layout;

            ClientTableLayout.FixDirtyGridLayouts(view);

            // The padded row now has two cells and the column count has not changed.
            Assert.Equal(2, grid.Rows[1].Cells.Count);
            Assert.Equal(2, grid.Columns.Count);
        }

        [Fact]
        public void FixDirtyGridLayouts_ViewRowWithNoCells_GetsItsCells()
        {
            // An empty row between two full rows gets both of its cells, not just one.
            View view = GetView(2, 0, 2);
            var grid = (GridLayout)view.Canvas.Layout;

            ClientTableLayout.FixDirtyGridLayouts(view);

            Assert.Equal(2, grid.Rows[1].Cells.Count);
        }

        [Fact]
        public void FixDirtyDataInLayout_RowWiderThanTheColumns_AddsTheMissingColumns()
        {
            // The first row has three cells against two declared columns. The repair must widen
            // the grid to three columns and pad the one-cell row to match.
            View view = GetView(3, 1);
            var grid = (GridLayout)view.Canvas.Layout;

            ClientTableLayout.FixDirtyDataInLayout(grid);

            Assert.Equal(3, grid.Columns.Count);
            Assert.Equal(3, grid.Rows[1].Cells.Count);
            // The repaired grid is run through GenerateTableArray and IsTableLayoutDirty, which
            // must find nothing left to fix.
            Assert.False(ClientTableLayout.IsTableLayoutDirty(ClientTableLayout.GenerateTableArray(grid), grid));
        }
    }
}

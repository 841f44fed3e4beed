/*
 * Internal row geometry for the tree: preferred row height, page row counts, row bounds, and
 * hit-testing by point, with a cache that ClearCache empties.
 */
using System;

namespace SourceCode.Management.Controls.Tree
{
    interface IRowLayout : IDisposable
    {
        int PreferredRowHeight { get; set; }

        int PageRowCount { get; }

        int CurrentPageSize { get; }

        System.Drawing.Rectangle GetRowBounds(int rowNo);

        int GetRowAt(System.Drawing.Point point);

        int GetFirstRow(int lastPageRow);

        void ClearCache();
    }
}

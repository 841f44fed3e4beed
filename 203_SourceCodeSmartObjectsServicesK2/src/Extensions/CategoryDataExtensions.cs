/*
 * Pulls process ids out of category data, keeping only PID-typed entries whose text parses as an
 * integer.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.Categories.Client;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    internal static class CategoryDataExtensions
    {

        internal static IEnumerable<int> GetThinClientProcessIds(this IEnumerable<CategoryData> categoryDataArray)
        {
            foreach (var value in categoryDataArray.Where(i => i.DataType == CategoryServer.dataType.PID))
            {
                // Unparseable values are skipped, so the lazy sequence can be shorter than the
                // count of PID entries.
                if (int.TryParse(value.Data, out var pid))
                {
                    yield return pid;
                }
            }
        }
    }
}

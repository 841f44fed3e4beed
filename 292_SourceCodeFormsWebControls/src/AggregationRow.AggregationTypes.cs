/*
 * Stores a row's aggregation choice in a private field of the nested enum type; until it is
 * assigned, the field holds None.
 */
using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
    //////////////////////////////////////////////////////////////////////////////	
    // Aggregation Row
    //
    public partial class AggregationRow
    {
        private AggregationTypes _aggregationOption;

        public enum AggregationTypes
        {
            None,
            Count,
            Sum,
            Avg,
            Min,
            Max
        }
    }
}

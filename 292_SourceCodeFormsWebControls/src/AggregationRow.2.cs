using System.Web.UI;

namespace SourceCode.Forms.Web.Controls
{
    //////////////////////////////////////////////////////////////////////////////	
    // Aggregation Row
    //
    [ToolboxData("<{0}:AggregationRow runat=server></{0}:AggregationRow>")]
    public class AggregationRow
    {
        /// <summary>
        /// Defaults to None, the first enum member.
        /// </summary>
        private AggregationTypes _aggregationOption;

        /// <summary>
        /// Member order matters, because SortDoAggregation orders rows by these underlying values:
        /// None, Count, Sum, Avg, Min, Max.
        /// </summary>
        public enum AggregationTypes
        {
            None,
            Count,
            Sum,
            Avg,
            Min,
            Max
        }

        public AggregationTypes DoAggregation
        {
            get { return _aggregationOption; }
            set { _aggregationOption = value; }
        }

        public AggregationRow()
        {
        }

        public AggregationRow(AggregationTypes doAggregation)
        {
            DoAggregation = doAggregation;
        }
    }
}

// Stand-in for ERPConnect's ranges of a selection parameter.
using System.Collections.Generic;

namespace ERPConnect.Queries
{
    public class RangeCollection : List<Range>
    {
        public void Add(Sign sign, RangeOption option, string lowValue)
        {
            Add(sign, option, lowValue, null);
        }

        public void Add(Sign sign, RangeOption option, string lowValue, string highValue)
        {
            Add(new Range { Sign = sign, Option = option, LowValue = lowValue, HighValue = highValue });
        }
    }
}

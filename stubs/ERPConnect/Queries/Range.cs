// Stand-in for one ERPConnect selection range.
namespace ERPConnect.Queries
{
    public class Range
    {
        public Sign Sign;
        public RangeOption Option;
        public string LowValue;
        public string HighValue;
    }
}

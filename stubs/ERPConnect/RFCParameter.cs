// Stand-in for an ERPConnect function parameter: a value, or a structure or table.
namespace ERPConnect
{
    public class RFCParameter
    {
        public object ParamValue { get; set; }
        public int Length { get; set; }
        public int Decimals { get; set; }
        public RFCTYPE Type { get; set; }
        public RFCStructure Structure { get; set; }
        public RFCTable Table { get; set; }

        public RFCStructure ToStructure()
        {
            return Structure;
        }

        public RFCTable ToTable()
        {
            return Table;
        }
    }
}

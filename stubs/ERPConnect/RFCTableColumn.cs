// Stand-in for an ERPConnect field definition.
namespace ERPConnect
{
    public class RFCTableColumn
    {
        public int Length { get; set; }
        public int Decimals { get; set; }
    }
}

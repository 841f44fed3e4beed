// Stand-in for ERPConnect's range options, as SAP names them.
namespace ERPConnect.Queries
{
    public enum RangeOption
    {
        EQ, NE, GT, GE, LT, LE, BT, NB, CP, NP
    }
}

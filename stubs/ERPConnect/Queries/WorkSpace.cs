// Stand-in for ERPConnect's SAP query work areas.
namespace ERPConnect.Queries
{
    public enum WorkSpace
    {
        Local,
        GlobalWorkArea
    }
}

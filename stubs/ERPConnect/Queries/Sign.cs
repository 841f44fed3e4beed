// Stand-in for ERPConnect's range signs: include or exclude.
namespace ERPConnect.Queries
{
    public enum Sign
    {
        I,
        E
    }
}

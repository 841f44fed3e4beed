// Stand-in for ERPConnect's kinds of query selection parameter.
namespace ERPConnect.Queries
{
    public enum Kind
    {
        TextOption,
        SelectOption
    }
}

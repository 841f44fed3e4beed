// Stand-in for ERPConnect's RFC parameter types: only the table type is asked for.
namespace ERPConnect
{
    public enum RFCTYPE
    {
        CHAR,
        ITAB
    }
}

// Stand-in: how a parameter's value came back.
namespace Oracle.DataAccess.Client
{
    public enum OracleParameterStatus
    {
        Success,
        NullFetched,
        NullInsert,
        Truncation,
    }
}

// Stand-in: the Oracle data provider's error.
namespace Oracle.DataAccess.Client
{
    using System.Data.Common;

    public sealed class OracleException : DbException
    {
        public OracleException(string message) : base(message)
        {
        }
    }
}

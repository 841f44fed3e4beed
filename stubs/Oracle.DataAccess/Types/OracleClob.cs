// Stand-in: a character large object's value.
namespace Oracle.DataAccess.Types
{
    public sealed class OracleClob
    {
        public OracleClob(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}

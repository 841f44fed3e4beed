// Stand-in: the Oracle data provider's parameter, written from the Oracle service's calls.
namespace Oracle.DataAccess.Client
{
    using System.Data;

    public sealed class OracleParameter
    {
        public OracleParameter()
        {
        }

        /// <summary>
        /// OracleDbType stays Varchar2 whatever the value; the provider infers the type from the
        /// value.
        /// </summary>
        public OracleParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        public OracleParameter(string parameterName, OracleDbType type, int size)
            : this(parameterName, type)
        {
            Size = size;
        }

        public OracleParameter(string parameterName, OracleDbType type, object value, ParameterDirection direction)
            : this(parameterName, type)
        {
            Value = value;
            Direction = direction;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }

        public OracleDbType OracleDbType { get; set; } = OracleDbType.Varchar2;

        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public int Size { get; set; }

        public byte Precision { get; set; }

        public byte Scale { get; set; }

        public OracleParameterStatus Status { get; set; }
    }
}

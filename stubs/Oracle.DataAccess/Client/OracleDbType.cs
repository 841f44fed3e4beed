// Stand-in: the Oracle column and parameter types the Oracle service names.
namespace Oracle.DataAccess.Client
{
    public enum OracleDbType
    {
        BFile, Blob, Byte, Char, Clob, Date, Decimal, Double, Long, LongRaw, Int16, Int32, Int64,
        IntervalDS, IntervalYM, NClob, NChar, NVarchar2, Raw, RefCursor, Single, TimeStamp,
        TimeStampLTZ, TimeStampTZ, Varchar2, XmlType, Array, Object, Ref, BinaryDouble, BinaryFloat,
    }
}

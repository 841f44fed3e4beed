/*
 * Adapts the provider-neutral data layer to SQL Server: it builds connections with multiple active
 * result sets, turns names and ReliableDbType values into '@'-prefixed SqlParameters, converts CLR
 * values to database values and back, runs bulk copies and rewrites selected SqlExceptions. One
 * shared instance, Default, builds its retry policies once in the private constructor and hands
 * them out by RetryPolicyType. CoerceToDbValue feeds the parameter-copying CreateDbDataParameter.
 * CoerceFromDbValue unwraps System.Data.SqlTypes values through the _dbTypes table and then calls
 * itself on the unwrapped value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using SourceCode.Data.Configuration;
using SourceCode.Net.TransientFaultRecovery;

namespace SourceCode.Data.Sql
{
    public sealed class SqlDataAccessProvider : IDataAccessProvider, IDisposable
    {
        /// <summary>
        /// Filled once by the constructor with the connection, command, transaction and failover
        /// policies that CreateDefaultRetryPolicy selects from.
        /// </summary>
        private readonly PolicyConfigurationElement _defaultPolicy;

        private SqlDataAccessProvider()
        {
            if (_defaultPolicy == null)
            {
                // One instance is shared by the CommandTransaction command entry and the
                // transaction policy.
                JitterIntervalStrategy fastRetryStrategy = new JitterIntervalStrategy("DefaultSqlJitterInterval.Fast")
                {
                    FastFirstRetry = false,
                    Jitter = TimeSpan.FromMilliseconds(100),
                    Interval = TimeSpan.FromMilliseconds(150),
                };

                // Used only by the failover policy.
                IncrementalIntervalStrategy singleRetryStrategy = new IncrementalIntervalStrategy("DefaultSqlIncremental")
                {
                    FastFirstRetry = false,
                    Minimum = TimeSpan.FromMilliseconds(1),
                    Delta = TimeSpan.FromMilliseconds(1),
                };

                // Shared by the connection policy and the AmbientTransaction command entry; only
                // its name is set here.
                ExponentialIntervalStrategy multipleRetryStrategy = new ExponentialIntervalStrategy("DefaultSqlExponentialInterval");
                // One decision object serves both the connection policy and the AmbientTransaction
                // command entry.
                SqlDatabaseTransientDecision retryDecision = new SqlDatabaseTransientDecision("DefaultSqlDecision");
                // The command policy holds two named entries, each pairing a decision with a
                // strategy. The CommandTransaction decision sets DisableInTransaction, so it
                // reports no failure as transient while a transactional TransactionFrame is
                // current.
                PolicyConfigurationElement policyConfig = new PolicyConfigurationElement
                {
                    ConnectionPolicy = new SingleRetryPolicy("DefaultSqlConnectionPolicy")
                    {
                        Decision = retryDecision,
                        Strategy = multipleRetryStrategy,
                    },
                    CommandPolicy = new MultipleRetryPolicy("DefaultSqlCommandPolicy")
                    {
                        { "AmbientTransaction", retryDecision, multipleRetryStrategy },
                        { "CommandTransaction", new SqlDatabaseTransactionDecision("DefaultSqlCommandDecision.Transaction") { DisableInTransaction = true }, fastRetryStrategy },
                    },
                    TransactionPolicy = new SingleRetryPolicy("DefaultSqlTransactionPolicy")
                    {
                        Decision = new SqlDatabaseTransactionDecision("DefaultSqlTransactionDecision"),
                        Strategy = fastRetryStrategy,
                    },
                    FailoverPolicy = new SingleRetryPolicy("DefaultSqlFailoverPolicy")
                    {
                        Decision = new SqlNetworkConnectivityDecision("DefaultSqlFailoverDecision"),
                        Strategy = singleRetryStrategy,
                    },
                };

                _defaultPolicy = policyConfig;
            }
        }

        /// <summary>
        /// Callers reach the provider only through this property because the constructor is
        /// private, so the policies are built once when the type initializes.
        /// </summary>
        public static SqlDataAccessProvider Default { get; } = new SqlDataAccessProvider();

        public IDbConnection AcquireConnection(string connectionString)
        {
            // MultipleActiveResultSets is forced on, overriding any value in the caller's string.
            // The returned SqlConnection is not opened, and the caller owns and disposes it.
            SqlConnectionStringBuilder connectionStringBuilder = new(connectionString)
            {
                MultipleActiveResultSets = true,
            };

            return new SqlConnection(connectionStringBuilder.ConnectionString);
        }

        /// <summary>
        /// Empty because the provider holds no disposable resources; callers own the connections.
        /// </summary>
        public void Dispose()
        {
        }

        public IDbDataParameter CreateDbDataParameter(string name, ReliableDbType type, string subtypeName)
        {
            if (type == ReliableDbType.Object)
                return new SqlParameter("@" + name, SqlDbType.Udt) { UdtTypeName = subtypeName };
            else if (type == ReliableDbType.Array)
                return new SqlParameter("@" + name, SqlDbType.Structured) { TypeName = subtypeName };
            else if (type == ReliableDbType.DBNull)
                return new SqlParameter() { ParameterName = "@" + name, SqlDbType = SqlDbType.VarBinary };
            else
                return new SqlParameter() { ParameterName = "@" + name, SqlDbType = ToSqlDbType(type) };
        }

        /// <summary>
        /// Normalises an existing parameter for SQL Server. Its value goes through CoerceToDbValue,
        /// so null becomes DBNull.Value and an enum becomes its underlying integer, and the name
        /// gains '@' only when it lacks one.
        /// </summary>
        public IDbDataParameter CreateDbDataParameter(IDbDataParameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            ReliableDbType type;
            string subtype;
            // The computed type and subtype are discarded; only the coerced value is used.
            object value = CoerceToDbValue(parameter.Value, null, out type, out subtype);
            // ParameterName must be non-empty, because its first character is read.
            string name = parameter.ParameterName[0] == '@' ? parameter.ParameterName : "@" + parameter.ParameterName;

            // A SqlParameter is updated in place and the same instance returned, keeping its
            // SqlDbType and other settings.
            if (parameter is SqlParameter sqlParameter)
            {
                sqlParameter.ParameterName = name;
                sqlParameter.Value = value;
                return sqlParameter;
            }

            // A parameter from another provider is copied into a new SqlParameter; properties not
            // listed here are not carried over.
            return new SqlParameter()
            {
                ParameterName = name,
                DbType = parameter.DbType,
                Precision = parameter.Precision,
                Scale = parameter.Scale,
                Size = parameter.Size,
                Direction = parameter.Direction,
                IsNullable = parameter.IsNullable,
                SourceColumn = parameter.SourceColumn,
                Value = value,
            };
        }

        public void CompleteCommand(IDbCommand command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            // Preemptively unbind under/output parameters
            // Reduce buildup of 'stale' SqlParameter instances
            // and their references.
            command.Parameters.Clear();
        }

        /// <summary>
        /// The connection and transaction are cast to SqlConnection and SqlTransaction, so objects
        /// from other providers throw InvalidCastException. options.Behaviors is cast straight to
        /// SqlBulkCopyOptions, so its values must match that enum.
        /// </summary>
        public void CopyRows(IDbConnection connection, IDbTransaction transaction, RowCopyInfo options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            using (SqlBulkCopy bulkCopy = new((SqlConnection)connection, (SqlBulkCopyOptions)options.Behaviors, (SqlTransaction)transaction))
            {
                if (options.ColumnMappings != null)
                {
                    foreach (ColumnMapping columnMapping in options.ColumnMappings)
                    {
                        // A negative ordinal means that side is named, which selects one of four
                        // overloads. For example, SourceOrdinal -1 with DestinationOrdinal 2 maps
                        // the column named SourceName to destination column 2.
                        if (columnMapping.SourceOrdinal < 0)
                        {
                            if (columnMapping.DestinationOrdinal < 0)
                                bulkCopy.ColumnMappings.Add(columnMapping.SourceName, columnMapping.DestinationName);
                            else
                                bulkCopy.ColumnMappings.Add(columnMapping.SourceName, columnMapping.DestinationOrdinal);
                        }
                        else if (columnMapping.DestinationOrdinal < 0)
                            bulkCopy.ColumnMappings.Add(columnMapping.SourceOrdinal, columnMapping.DestinationName);
                        else
                            bulkCopy.ColumnMappings.Add(columnMapping.SourceOrdinal, columnMapping.DestinationOrdinal);
                    }
                }

                bulkCopy.DestinationTableName = options.DestinationTableName;

                // Zero or a negative value leaves the SqlBulkCopy default timeout in place.
                if (options.Timeout > 0)
                    bulkCopy.BulkCopyTimeout = options.Timeout;

                // The using block disposes the SqlBulkCopy even when the write throws.
                bulkCopy.WriteToServer(options.SourceData);
            }
        }

        /// <summary>
        /// Unsigned types map to the signed type of the same width, so UInt32 becomes Int. SByte
        /// maps to TinyInt and StringFixedLength to NVarChar. Any value not listed, DBNull
        /// included, maps to Variant.
        /// </summary>
        private static SqlDbType ToSqlDbType(ReliableDbType type)
        {
            switch (type)
            {
                case ReliableDbType.Binary: return SqlDbType.VarBinary;
                case ReliableDbType.Byte: return SqlDbType.TinyInt;
                case ReliableDbType.Boolean: return SqlDbType.Bit;
                case ReliableDbType.Char: return SqlDbType.NChar;
                case ReliableDbType.Date: return SqlDbType.Date;
                case ReliableDbType.DateTime: return SqlDbType.DateTime;
                case ReliableDbType.Decimal: return SqlDbType.Decimal;
                case ReliableDbType.Double: return SqlDbType.Float;
                case ReliableDbType.Guid: return SqlDbType.UniqueIdentifier;
                case ReliableDbType.Int16: return SqlDbType.SmallInt;
                case ReliableDbType.Int32: return SqlDbType.Int;
                case ReliableDbType.Int64: return SqlDbType.BigInt;
                case ReliableDbType.Object: return SqlDbType.Udt;
                case ReliableDbType.SByte: return SqlDbType.TinyInt;
                case ReliableDbType.Single: return SqlDbType.Real;
                case ReliableDbType.String: return SqlDbType.NVarChar;
                case ReliableDbType.UInt16: return SqlDbType.SmallInt;
                case ReliableDbType.UInt32: return SqlDbType.Int;
                case ReliableDbType.UInt64: return SqlDbType.BigInt;
                case ReliableDbType.StringFixedLength: return SqlDbType.NVarChar;
                case ReliableDbType.Xml: return SqlDbType.Xml;
                case ReliableDbType.DateTime2: return SqlDbType.DateTime2;
                case ReliableDbType.DateTimeOffset: return SqlDbType.DateTimeOffset;
                case ReliableDbType.Array: return SqlDbType.Structured;
                case ReliableDbType.Time: return SqlDbType.Time;
                default: return SqlDbType.Variant;
            }
        }

        /// <summary>
        /// Selection is delegated to the configuration element built in the constructor.
        /// </summary>
        public RetryPolicy CreateDefaultRetryPolicy(RetryPolicyType type)
        {
            return _defaultPolicy.GetPolicy(type);
        }

        /// <summary>
        /// Picks the database value and ReliableDbType for a CLR value. A non-null value's runtime
        /// type overrides typeHint, a null value is typed by the hint alone, and with neither the
        /// result is DBNull. subtype is never set to anything but null here.
        /// </summary>
        public object CoerceToDbValue(object value, Type typeHint, out ReliableDbType type, out string subtype)
        {
            subtype = null;
            typeHint = (value == null) ? typeHint : value.GetType();
            if (typeHint == null)
            {
                type = ReliableDbType.DBNull;
                return DBNull.Value;
            }

            // Handle Nullable<> types...
            if (typeHint.IsValueType)
            {
                // int? becomes int, so a null value with hint typeof(int?) yields type Int32 and
                // value DBNull.Value.
                if (typeHint.IsGenericType && typeHint.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    typeHint = typeHint.GetGenericArguments()[0];
                }
            }

            // For an enum this is the type code of the underlying type, so an int-backed enum
            // reports Int32.
            TypeCode javaTypeCode = Type.GetTypeCode(typeHint);
            if (typeHint.IsEnum && value != null)
            {
                // The enum becomes its underlying integer; for example, a member with value 2
                // becomes boxed int 2.
                value = Convert.ChangeType(value, javaTypeCode, CultureInfo.InvariantCulture);
            }

            // A null value with a non-null hint keeps the hint's type but carries DBNull.Value.
            if (value == null)
            {
                value = DBNull.Value;
            }

            switch (javaTypeCode)
            {
                case TypeCode.Boolean:
                    type = ReliableDbType.Boolean;
                    return value;
                case TypeCode.Char:
                    type = ReliableDbType.Char;
                    return value;
                case TypeCode.Byte:
                    type = ReliableDbType.Byte;
                    return value;
                case TypeCode.DateTime:
                    type = ReliableDbType.DateTime;
                    return value;
                case TypeCode.Decimal:
                    type = ReliableDbType.Decimal;
                    return value;
                case TypeCode.Double:
                    type = ReliableDbType.Double;
                    return value;
                case TypeCode.Empty:
                case TypeCode.DBNull:
                    type = ReliableDbType.DBNull;
                    value = DBNull.Value;
                    return value;
                case TypeCode.Int16:
                    type = ReliableDbType.Int16;
                    return value;
                case TypeCode.Int32:
                    type = ReliableDbType.Int32;
                    return value;
                case TypeCode.Int64:
                    type = ReliableDbType.Int64;
                    return value;
                case TypeCode.SByte:
                    type = ReliableDbType.SByte;
                    return value;
                case TypeCode.Single:
                    type = ReliableDbType.Single;
                    return value;
                case TypeCode.String:
                    type = ReliableDbType.String;
                    return value;
                case TypeCode.UInt16:
                    type = ReliableDbType.UInt16;
                    return value;
                case TypeCode.UInt32:
                    type = ReliableDbType.UInt32;
                    return value;
                case TypeCode.UInt64:
                    type = ReliableDbType.UInt64;
                    return value;
                // TypeCode.Object lands here. Guid, byte arrays and Streams, and TimeSpan get
                // specific types. Anything else, DateTimeOffset included, is reported as Object,
                // which the name-based CreateDbDataParameter turns into a UDT parameter.
                default:
                    if (value is Guid || typeHint == typeof(Guid))
                        type = ReliableDbType.Guid;
                    else if (value is byte[] || typeof(Stream).IsAssignableFrom(typeHint) || typeHint == typeof(byte[]))
                        type = ReliableDbType.Binary;
                    else if (value is TimeSpan || typeHint == typeof(TimeSpan))
                        type = ReliableDbType.Time;
                    else
                        type = ReliableDbType.Object;
                    return value;
            }
        }

        /// <summary>
        /// Keyed by exact runtime type handle, so only these SqlTypes are unwrapped. The SqlDbType
        /// values serve as tags for the switch in CoerceFromDbValue, where each case casts back to
        /// the matching SqlTypes type.
        /// </summary>
        private static readonly Dictionary<RuntimeTypeHandle, SqlDbType> _dbTypes = new()
        {
            { typeof(SqlBinary).TypeHandle, SqlDbType.Binary },
            { typeof(SqlBoolean).TypeHandle, SqlDbType.Bit },
            { typeof(SqlByte).TypeHandle, SqlDbType.TinyInt },
            { typeof(SqlBytes).TypeHandle, SqlDbType.VarBinary },
            { typeof(SqlChars).TypeHandle, SqlDbType.NVarChar },
            { typeof(SqlDateTime).TypeHandle, SqlDbType.DateTime },
            { typeof(SqlDecimal).TypeHandle, SqlDbType.Decimal },
            { typeof(SqlDouble).TypeHandle, SqlDbType.Real },
            { typeof(SqlGuid).TypeHandle, SqlDbType.UniqueIdentifier },
            { typeof(SqlInt16).TypeHandle, SqlDbType.SmallInt },
            { typeof(SqlInt32).TypeHandle, SqlDbType.Int },
            { typeof(SqlInt64).TypeHandle, SqlDbType.BigInt },
            { typeof(SqlMoney).TypeHandle, SqlDbType.Money },
            { typeof(SqlSingle).TypeHandle, SqlDbType.Float },
            { typeof(SqlString).TypeHandle, SqlDbType.Text },
            { typeof(SqlXml).TypeHandle, SqlDbType.Xml },
        };

        /// <summary>
        /// Tries each step in turn. Null or DBNull gives default(T), a value already of type T is
        /// returned, and a null INullable gives default(T). Next come IConvertible conversion with
        /// the invariant culture and SqlTypes unwrapping with recursion, then array, stream and
        /// enum adjustments before a final cast. That cast throws InvalidCastException if nothing
        /// applied. Example: a SqlInt32 holding 5 asked for as long is not IConvertible, so it is
        /// unwrapped to int 5, which the recursive call converts to 5L.
        /// </summary>
        public T CoerceFromDbValue<T>(object value)
        {
            if (value is null || Convert.IsDBNull(value))
                return default;

            if (value is T variable)
                return variable;

            if (value is INullable nullable && nullable.IsNull)
                return default;

            // Where rules are defined, coerce to them.
            if (value is IConvertible convertible)
            {
                try
                {
                    // A failed conversion does not end the method: the exception is caught and the
                    // later steps are tried.
                    return (T)convertible.ToType(typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    ex.Suppress("Used in absence of 'TryConvert'.");
                }
            }

            // If at least 1 rule is not matched, use original rules/mechanics.
            if (_dbTypes.TryGetValue(Type.GetTypeHandle(value), out SqlDbType type))
            {
                switch (type)
                {
                    case SqlDbType.Binary:
                        return this.CoerceFromDbValue<T>(((SqlBinary)value).Value);
                    case SqlDbType.Bit:
                        return this.CoerceFromDbValue<T>(((SqlBoolean)value).Value);
                    case SqlDbType.TinyInt:
                        return this.CoerceFromDbValue<T>(((SqlByte)value).Value);
                    case SqlDbType.VarBinary:
                        // For T of Stream, the SqlBytes stream is returned rather than its byte
                        // array.
                        if (typeof(Stream) == typeof(T))
                            return (T)(object)((SqlBytes)value).Stream;
                        return this.CoerceFromDbValue<T>(((SqlBytes)value).Value);
                    case SqlDbType.NVarChar:
                        return this.CoerceFromDbValue<T>(((SqlChars)value).Value);
                    case SqlDbType.DateTime:
                        return this.CoerceFromDbValue<T>(((SqlDateTime)value).Value);
                    case SqlDbType.Decimal:
                        return this.CoerceFromDbValue<T>(((SqlDecimal)value).Value);
                    case SqlDbType.Real:
                        return this.CoerceFromDbValue<T>(((SqlDouble)value).Value);
                    case SqlDbType.UniqueIdentifier:
                        return this.CoerceFromDbValue<T>(((SqlGuid)value).Value);
                    case SqlDbType.SmallInt:
                        return this.CoerceFromDbValue<T>(((SqlInt16)value).Value);
                    case SqlDbType.Int:
                        return this.CoerceFromDbValue<T>(((SqlInt32)value).Value);
                    case SqlDbType.BigInt:
                        return this.CoerceFromDbValue<T>(((SqlInt64)value).Value);
                    case SqlDbType.Money:
                        return this.CoerceFromDbValue<T>(((SqlMoney)value).Value);
                    case SqlDbType.Float:
                        return this.CoerceFromDbValue<T>(((SqlSingle)value).Value);
                    case SqlDbType.Text:
                        return this.CoerceFromDbValue<T>(((SqlString)value).Value);
                    case SqlDbType.Xml:
                        // For T of XmlReader, a reader over the XML is returned rather than its
                        // string.
                        if (typeof(XmlReader) == typeof(T))
                            return (T)(object)((SqlXml)value).CreateReader();
                        return this.CoerceFromDbValue<T>(((SqlXml)value).Value);
                }
            }

            Type type2 = typeof(T);
            switch (Type.GetTypeCode(type2))
            {
                // For byte or char, only the first element of an array is taken, and an empty
                // array throws IndexOutOfRangeException.
                case TypeCode.Byte:
                    if (value is byte[])
                        value = ((byte[])value)[0];
                    break;
                case TypeCode.Char:
                    if (value is char[])
                        value = ((char[])value)[0];
                    break;
                case TypeCode.String:
                    if (value is char[])
                        value = new string((char[])value);
                    break;
                default:
                    // A byte array requested as Stream is wrapped in a MemoryStream over the same
                    // array.
                    if (type2 == typeof(Stream) && value is byte[])
                        value = new MemoryStream((byte[])value);
                    break;
            }

            // A string is parsed by member name, ignoring case; other values, such as an integer
            // column, go through Enum.ToObject.
            if (type2.IsEnum)
            {
                if (value is string)
                    return (T)Enum.Parse(type2, (string)value, true);
                return (T)Enum.ToObject(type2, value);
            }

            return (T)value;
        }

        /// <summary>
        /// Only SqlExceptions are handled. For every error numbered 50000, its message goes to
        /// CreateException together with the result built so far, and a non-null return replaces
        /// result, so with several such errors the last non-null one wins. Returns true only when a
        /// replacement was produced that is not the input exception.
        /// </summary>
        public bool TryTransformException(DbException exception, out Exception result)
        {
            result = null;
            if (!(exception is SqlException sqlex))
                return false;

            foreach (SqlError error in sqlex.Errors.Cast<SqlError>())
            {
                if (error.Number == 50000)
                {
                    Exception ex = DataConfigurationSection.Instance.CreateException(result, error.Message);
                    if (ex is not null)
                        result = ex;
                }
            }

            return result != null && result != exception;
        }
    }
}
